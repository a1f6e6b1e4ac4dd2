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
    /// The cities of one province, for the area choice.
    /// </summary>
    public class RegisterDetailCityViewModel : ViewModelBase
    {
        private IFilterService _service;

        /// <summary>
        /// Must match the Cities property name: the page binds ItemsSource through it.
        /// </summary>
        public static string CityPropertyName = "Cities";

        public RegisterDetailCityViewModel()
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _service = AppContainer.Container.Resolve<IFilterService>();
            }
        }

        private string _province;
        public string Province
        {
            get { return _province; }
            set
            {
                if (string.Equals(_province, value, StringComparison.Ordinal))
                    return;
                _province = value;
                OnPropertyChanged("Province");
            }
        }

        private ObservableCollection<City> _items;
        public ObservableCollection<City> Cities
        {
            get { return _items; }
            set
            {
                if (_items == value)
                    return;
                _items = value;
                OnPropertyChanged(CityPropertyName);
            }
        }

        public async Task LoadData()
        {
            var items = await LoadListAsync(() => _service.Cities(Province));
            if (items != null)
                Cities = new ObservableCollection<City>(items);
        }
    }
}
