using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Autofac;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.Repository.Abstract;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// The schools of a city and district.
    /// </summary>
    public class RegisterDetailSchoolViewModel : ViewModelBase
    {
        private IFilterService _service;

        /// <summary>
        /// Must match the Schools property name: the page binds ItemsSource through it.
        /// </summary>
        public static string SchoolPropertyName = "Schools";

        public RegisterDetailSchoolViewModel()
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _service = AppContainer.Container.Resolve<IFilterService>();
            }
        }

        private string _city;
        public string City
        {
            get { return _city; }
            set
            {
                if (string.Equals(_city, value, StringComparison.Ordinal))
                    return;
                _city = value;
                OnPropertyChanged("City");
            }
        }

        private string _district;
        public string District
        {
            get { return _district; }
            set
            {
                if (string.Equals(_district, value, StringComparison.Ordinal))
                    return;
                _district = value;
                OnPropertyChanged("District");
            }
        }

        private ObservableCollection<School> _items;
        public ObservableCollection<School> Schools
        {
            get { return _items; }
            set
            {
                if (_items == value)
                    return;
                _items = value;
                OnPropertyChanged(SchoolPropertyName);
            }
        }

        public async Task LoadData()
        {
            var items = await LoadListAsync(() => _service.Schools(City, District));
            if (items != null)
                Schools = new ObservableCollection<School>(items);
        }
    }
}
