using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using Toasts.Forms.Plugin.Abstractions;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.Network;
using BrireRel.Pages;
using BrireRel.Repository.Abstract;
using Xamarin.Forms;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// Lists exams page by page, newest first within each page, and refreshes the whole list after
    /// freezing, finishing or deleting an exam.
    /// </summary>
    public class AssignmentListViewModel : ViewModelBase
    {
        private IExamService _service;
        private INavigation _navigation;
        /// <summary>
        /// Also drives PageNo, so changing it changes which page the next load asks for.
        /// </summary>
        private const int PAGE_SIZE = 30;
        public AssignmentListViewModel(INavigation navigation)
        {
            // The service is resolved from the root container, not from the scope, so it outlives
            // the scope.
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                _service = AppContainer.Container.Resolve<BrireRel.Repository.Abstract.IExamService>();
            }

            _navigation = navigation;
            Exams = new ObservableCollection<Exam>();
            this.IsLoadedAllItems = false;
        }
        public static string ExamsPropertyName = "Exams";
        private ObservableCollection<Exam> _exams;
        public ObservableCollection<Exam> Exams
        {
            get { return _exams; }
            set
            {
                if (_exams == value) return;

                _exams = value;
                // PageNo is computed from Exams, so replacing the collection also raises its
                // change notice.
                OnPropertyChanged("PageNo");
                OnPropertyChanged("Exams");
            }
        }

        /// <summary>
        /// Next page to request, derived from how many exams are already loaded: 0 items gives 1,
        /// 30 gives 2, 45 gives 2 again.
        /// </summary>
        private int PageNo
        {
            get
            {
                if (Exams == null)
                    return 1;

                // A short last page marks the list as fully loaded, so no page is asked for
                // after it.
                return Exams.Count / PAGE_SIZE + 1;
            }
        }

        private bool _isLoadedAllItems;
        public bool IsLoadedAllItems
        {
            get { return _isLoadedAllItems; }
            set
            {
                if (_isLoadedAllItems == value)
                    return;

                _isLoadedAllItems = value;
                OnPropertyChanged("IsLoadedAllItems");
            }
        }

        /// <summary>
        /// examId must parse as an integer; a non-numeric value throws. Returns null when no loaded
        /// exam matches.
        /// </summary>
        public Exam GetExamItemByExamId(string examId)
        {
            return Exams.Where(e => e.Id == Int32.Parse(examId)).FirstOrDefault();
        }
        /// <summary>
        /// Appends the next page to Exams. An empty result marks the list as fully loaded and adds
        /// nothing; a page shorter than PAGE_SIZE marks it after adding.
        /// </summary>
        public async Task LoadExams()
        {
            // CallAsync raises IsLoading while the page is fetched, so the list asks for no second
            // page meanwhile, and shows an error reply or a failed request.
            var exams = await CallAsync(() => _service.GetByPagination(PageNo, PAGE_SIZE));
            if (exams == null)
                return;

            if (exams.Value == null || exams.Value.Count() == 0)
            {
                this.IsLoadedAllItems = true;
                return;
            }

            // Sorting is per page only; order across pages depends on the order the service
            // returns pages in.
            foreach (var exam in exams.Value.OrderByDescending(e => e.Releasedate))
                Exams.Add(exam);
            this.IsLoadedAllItems = exams.Value.Count() < PAGE_SIZE;
        }

        public Task GetFreezeExam(string examId)
        {
            return RunExamAction(() => _service.Freeze(Int32.Parse(examId)), ConstantValue.ALERT_INFO_EXAM_FREEZED);
        }

        public Task FinishExam(string examId)
        {
            return RunExamAction(() => _service.Finish(Int32.Parse(examId)), ConstantValue.ALERT_INFO_EXAM_FINISHED);
        }

        public Task GetDeleteExam(string examId)
        {
            return RunExamAction(() => _service.Delete(Int32.Parse(examId)), ConstantValue.ALERT_INFO_EXAM_DELETED);
        }

        /// <summary>
        /// Runs one action on an exam; on success shows the message and reloads the list.
        /// </summary>
        private async Task RunExamAction(Func<Task<ServiceResponse<bool>>> action, string message)
        {
            if (await CallAsync(action) == null)
                return;
            await DisplayToast(ToastNotificationType.Success, ConstantValue.ALERT_SUCCESS, message);
            // The list is cleared first so PageNo drops back to 1 and the reload starts from the
            // first page.
            this.Exams.Clear();
            await this.LoadExams();
        }
    }
}
