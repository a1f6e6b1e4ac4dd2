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
    /// The districts of one city, the last step of the area choice.
    /// </summary>
    public class RegisterDetailAreaViewModel : ViewModelBase
    {
        private IFilterService _service;

        /// <summary>
        /// Must match the Districts property name: the page binds ItemsSource through it.
        /// </summary>
        public static string DistrictPropertyName = "Districts";

        public RegisterDetailAreaViewModel()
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

        private ObservableCollection<District> _items;
        public ObservableCollection<District> Districts
        {
            get { return _items; }
            set
            {
                if (_items == value)
                    return;
                _items = value;
                OnPropertyChanged(DistrictPropertyName);
            }
        }

        public async Task LoadData()
        {
            var items = await LoadListAsync(() => _service.Districts(City));
            if (items != null)
                Districts = new ObservableCollection<District>(items);
        }
    }
}
