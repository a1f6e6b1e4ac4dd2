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
    /// The grades of a school.
    /// </summary>
    public class RegisterDetailGradeViewModel : ViewModelBase
    {
        private IFilterService _service;

        /// <summary>
        /// Must match the Grades property name: the page binds ItemsSource through it.
        /// </summary>
        public static string GradePropertyName = "Grades";

        public RegisterDetailGradeViewModel()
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

        private ObservableCollection<Grade> _items;
        public ObservableCollection<Grade> Grades
        {
            get { return _items; }
            set
            {
                if (_items == value)
                    return;
                _items = value;
                OnPropertyChanged(GradePropertyName);
            }
        }

        public async Task LoadData()
        {
            var items = await LoadListAsync(() => _service.Grades(SchoolId, ConstantValue.WEB_SERVICE_PARAMETER_GRADE));
            if (items != null)
                Grades = new ObservableCollection<Grade>(items);
        }
    }
}
