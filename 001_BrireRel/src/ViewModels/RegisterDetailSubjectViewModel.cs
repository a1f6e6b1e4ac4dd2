/*
 * Holds the school id and the subject list for the subject picker and fetches the list from the
 * filter service. LoadData uses SchoolId, so the id must be set before it runs; it sets IsLoading
 * while waiting, then replaces Subjects, whose change notice refreshes any bound list.
 */
using System;
using System.Threading.Tasks;
using BrireRel.Network;
using BrireRel.Model;
using BrireRel.Repository.Abstract;
using BrireRel.Helpers;
using Autofac;
using System.Collections.ObjectModel;

namespace BrireRel.ViewModels
{
    public class RegisterDetailSubjectViewModel : ViewModelBase
    {
        private IFilterService _service;

        private string _schoolId;
        public string SchoolId {
            get {
                return _schoolId;
            }

            set {
                // Ordinal comparison; an equal value returns early and raises no change notice.
                if (string.Equals (_schoolId, value, StringComparison.Ordinal)) {
                    return;
                }
                _schoolId = value;
                OnPropertyChanged ("SchoolId");
            }

        }

        private ObservableCollection<SubjectFilter> _subject;

        public ObservableCollection<SubjectFilter> Subjects {
            get {
                return _subject;
            }

            set {
                if (_subject == value) {
                    return;
                }
                _subject = value;
                OnPropertyChanged ("Subjects");
            }

        }

        /// <summary>
        /// Pages bind by this name, so it must match the Subjects property name.
        /// </summary>
        public static string SubjectPropertyName = "Subjects";

        public RegisterDetailSubjectViewModel()
        {
            using (AppContainer.Container.BeginLifetimeScope()) {
                _service = AppContainer.Container.Resolve<IFilterService> ();
            }
        }

        public async Task LoadData()
        {
            try {
                
                IsLoading = true;
                var response = await _service.Subjects (SchoolId,EnumSchoolMetaType.科目.ToString());
                Subjects = new ObservableCollection<SubjectFilter> (response.Value);
                IsLoading = false;
            } catch (Exception pe) {
                IsLoading = false;
                DisplayAlert (ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_MSG);
                LogMessage.Log (pe.Message);
            }
        }
    }
}
