using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Autofac;
using BrireRel.Network;
using BrireRel.Repository.Abstract;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// A list a profile editor chooses from, loaded through the filter service.
    /// </summary>
    public class FilterListViewModel<T> : ViewModelBase
    {
        protected IFilterService _service;

        /// <summary>
        /// Must match the Items property name: the editor pages bind ItemsSource through it.
        /// </summary>
        public const string ItemsPropertyName = "Items";

        public FilterListViewModel()
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _service = AppContainer.Container.Resolve<IFilterService>();
            }
        }

        private ObservableCollection<T> _items;
        public ObservableCollection<T> Items
        {
            get { return _items; }
            set
            {
                if (_items == value)
                    return;
                _items = value;
                OnPropertyChanged(ItemsPropertyName);
            }
        }

        protected async Task Load(Func<Task<ServiceResponse<IEnumerable<T>>>> call)
        {
            var items = await LoadListAsync(call);
            if (items != null)
                Items = new ObservableCollection<T>(items);
        }
    }
}
