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
    /// The classes of a school's grade.
    /// </summary>
    public class RegisterDetailClassViewModel : ViewModelBase
    {
        private IFilterService _service;

        /// <summary>
        /// Must match the Classes property name: the page binds ItemsSource through it.
        /// </summary>
        public static string ClassPropertyName = "Classes";

        public RegisterDetailClassViewModel()
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _service = AppContainer.Container.Resolve<IFilterService>();
            }
        }

        private string _schoolId;
        public string SchoolId
        {
            get { return _schoolId; }
            set
            {
                if (string.Equals(_schoolId, value, StringComparison.Ordinal))
                    return;
                _schoolId = value;
                OnPropertyChanged("SchoolId");
            }
        }

        private string _gradeId;
        public string GradeId
        {
            get { return _gradeId; }
            set
            {
                if (string.Equals(_gradeId, value, StringComparison.Ordinal))
                    return;
                _gradeId = value;
                OnPropertyChanged("GradeId");
            }
        }

        private ObservableCollection<Class> _items;
        public ObservableCollection<Class> Classes
        {
            get { return _items; }
            set
            {
                if (_items == value)
                    return;
                _items = value;
                OnPropertyChanged(ClassPropertyName);
            }
        }

        public async Task LoadData()
        {
            var items = await LoadListAsync(() => _service.Classes(SchoolId, GradeId));
            if (items != null)
                Classes = new ObservableCollection<Class>(items);
        }
    }
}
