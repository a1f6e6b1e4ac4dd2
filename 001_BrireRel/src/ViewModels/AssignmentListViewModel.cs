using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using BrireRel.Helpers;
using BrireRel.Helpers.Analytics;
using BrireRel.Helpers.Toast;
using BrireRel.Model;
using BrireRel.Network;
using BrireRel.Pages;
using BrireRel.Repository.Abstract;
using BrireRel.Repository.Concreate;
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

                // A short last page keeps the count off a multiple of 30, so the same page is
                // asked for again on the next load.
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
        /// Appends the next page to Exams. An empty or missing result marks the list as fully
        /// loaded and adds nothing.
        /// </summary>
        public async Task LoadExams()
        {
            try
            {
                ServiceResponse<IEnumerable<Exam>> exams;
                exams = await _service.GetByPagination(PageNo, PAGE_SIZE);

                if (exams == null || exams.Data == null || exams.Data.Count() == 0)
                {
                    this.IsLoadedAllItems = true;
                    return;
                }

                // Sorting is per page only; order across pages depends on the order the service
                // returns pages in.
                foreach (var exam in exams.Data.OrderByDescending(e => e.CreatedOn))
                    Exams.Add(exam);
            }
            catch (WebException webEx)
            {
                MobileServiceHelper.HandleWebException(webEx);
            }
            catch (HttpRequestException httpEx)
            {
                GoogleAnalyticHelper.TrackErrorCode(httpEx.Message);
                ToastNotification.DisplayToast(httpEx.Message);
            }
        }

        public async Task GetFreezeExam(string examId)
        {
            try
            {
                var response = await _service.Freeze(Int32.Parse(examId));
                if (response.Status == Constants.MOBILE_SERVICE_RESPONSE_STATUS_OK)
                {
                    ToastNotification.DisplayToast(Repository.Concreate.Constants.MOBILE_SERVICE_RESPONSE_EXAM_FREEZE_SUCCESS_MESSAGE);
                    // The list is cleared first so PageNo drops back to 1 and the reload starts
                    // from the first page.
                    this.Exams.Clear();
                    await this.LoadExams();
                }
                else
                {
                    ToastNotification.DisplayToast(response.ErrorMessage);
                }
            }
            catch (WebException webEx)
            {
                MobileServiceHelper.HandleWebException(webEx);
            }
            catch (HttpRequestException httpEx)
            {
                GoogleAnalyticHelper.TrackErrorCode(httpEx.Message);
                ToastNotification.DisplayToast(httpEx.Message);
            }
        }

        public async Task FinishExam(string examId)
        {
            try
            {
                var response = await _service.Finish(Int32.Parse(examId));
                if (response.Status == Constants.MOBILE_SERVICE_RESPONSE_STATUS_OK)
                {
                    ToastNotification.DisplayToast(Repository.Concreate.Constants.MOBILE_SERVICE_RESPONSE_EXAM_FINISH_SUCCESS_MESSAGE);
                    this.Exams.Clear();
                    await this.LoadExams();
                }
                else
                {
                    ToastNotification.DisplayToast(response.ErrorMessage);
                }
            }
            catch (WebException webEx)
            {
                MobileServiceHelper.HandleWebException(webEx);
            }
            catch (HttpRequestException httpEx)
            {
                GoogleAnalyticHelper.TrackErrorCode(httpEx.Message);
                ToastNotification.DisplayToast(httpEx.Message);
            }
        }

        public async Task GetDeleteExam(string examId)
        {
            try
            {
                var response = await _service.Delete(Int32.Parse(examId));
                if (response.Status == Constants.MOBILE_SERVICE_RESPONSE_STATUS_OK)
                {
                    ToastNotification.DisplayToast(Repository.Concreate.Constants.MOBILE_SERVICE_RESPONSE_EXAM_DELETE_SUCCESS_MESSAGE);
                    this.Exams.Clear();
                    await this.LoadExams();
                }
                else
                {
                    ToastNotification.DisplayToast(response.ErrorMessage);
                }
            }
            catch (WebException webEx)
            {
                MobileServiceHelper.HandleWebException(webEx);
            }
            catch (HttpRequestException httpEx)
            {
                GoogleAnalyticHelper.TrackErrorCode(httpEx.Message);
                ToastNotification.DisplayToast(httpEx.Message);
            }
        }
    }
}
