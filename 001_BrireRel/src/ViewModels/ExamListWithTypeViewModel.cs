/*
 * Backs a paged list of exams filtered by type and status, along with the subject's recent scores
 * and whether the user is KDB. GetExams asks the overridable FetchExams for the next page and
 * drops exams already held. It files the rest into ExamGroups by YearMonth, appends them to
 * ExamItemList and re-sorts the groups newest first. Both collections hold the same Exam objects,
 * so a flag changed through either shows in both. The page requested, like PageNo, is derived from
 * ExamItemList's count. GetScoreList and GetExams turn service failures into toasts instead of
 * throwing.
 */
using Autofac;
using BrireRel.Model;
using BrireRel.Network;
using BrireRel.Repository.Abstract;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Toasts.Forms.Plugin.Abstractions;

namespace BrireRel.ViewModels
{
    public class ExamListWithTypeViewModel : ViewModelBase
    {
        public static string IsKDBPropertyName = "IsKDB";
        public static string ExamsPropertyName = "ExamGroups";

        protected readonly IExamService _service;
        /// <summary>
        /// Page length for every fetch; the PageSize property is set from it, but fetches read this
        /// constant.
        /// </summary>
        readonly IRegisterService _service_register; const int PAGE_SIZE = 30;
        /// <summary>
        /// Services come from the app's Autofac container. The collections start empty so that
        /// GetExams, GetScoreList and ClearExamIndicator can add to them without null checks.
        /// </summary>
        public ExamListWithTypeViewModel()
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _service = AppContainer.Container.Resolve<IExamService>();
                _service_register = AppContainer.Container.Resolve<IRegisterService>();
            }
            IsKDB = false;
            ExamGroups = new ObservableCollection<ExamGroup>();
            ExamItemList = new List<Exam>();
            ScoreList = new List<double>();
            PageSize = PAGE_SIZE;
            IsLoadedAllItems = false;
        }

        string subjectName;

        public string SubjectName
        {
            get { return subjectName; }
            set
            {
                // Uses an ordinal comparison; an equal value raises no change notification, as in
                // every setter here.
                if (string.Equals(subjectName, value, StringComparison.Ordinal))
                    return;
                subjectName = value;
                OnPropertyChanged("SubjectName");
            }
        }

        /// <summary>
        /// FetchExams sends this as-is as the server's type filter.
        /// </summary>
        string examType;

        public string ExamType
        {
            get { return examType; }
            set
            {
                if (string.Equals(examType, value, StringComparison.Ordinal))
                    return;
                examType = value;
                OnPropertyChanged(nameof(ExamType));
            }
        }

        string examStatus;

        public string ExamStatus
        {
            get { return examStatus; }
            set
            {
                if (string.Equals(examStatus, value, StringComparison.Ordinal))
                    return;
                examStatus = value;
                OnPropertyChanged(nameof(ExamStatus));
            }
        }

        public int PageNo
        {
            // Next page to request, counting from 1: 0 held exams give 1, 30 give 2, and 45 still
            // give 2.
            get { return ExamItemList == null ? 1 : ExamItemList.Count / PAGE_SIZE + 1; }
        }

        int pageSize;

        /// <summary>
        /// Bindable only; GetExams and FetchExams use PAGE_SIZE.
        /// </summary>
        public int PageSize
        {
            get { return pageSize; }
            set
            {
                if (pageSize == value)
                    return;

                pageSize = value;
                OnPropertyChanged(nameof(PageSize));
            }
        }
        bool isLoadedAllItems;

        /// <summary>
        /// GetExams sets this when a page comes back shorter than PAGE_SIZE, so a caller can stop
        /// asking for more.
        /// </summary>
        public bool IsLoadedAllItems
        {
            get { return isLoadedAllItems; }
            set
            {
                if (isLoadedAllItems == value)
                    return;

                isLoadedAllItems = value;
                OnPropertyChanged(nameof(IsLoadedAllItems));
            }
        }


        string subjectId;

        public string SubjectID
        {
            get { return subjectId; }
            set
            {
                if (string.Equals(subjectId, value, StringComparison.Ordinal))
                    return;
                subjectId = value;
                OnPropertyChanged("SubjectID");
            }
        }

        int pageNumber;

        public int PageNumber
        {
            get { return pageNumber; }
            set
            {
                if (pageNumber == value)
                    return;

                pageNumber = value;
                OnPropertyChanged(nameof(PageNumber));
            }
        }

        string title;

        public string Title
        {
            get { return title; }
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;
                title = value;
                OnPropertyChanged("Title");
            }
        }

        string currentExamId;

        public string CurrentExamId
        {
            get { return currentExamId; }
            set
            {
                if (string.Equals(currentExamId, value, StringComparison.Ordinal))
                    return;
                currentExamId = value;
                OnPropertyChanged("CurrentExamId");
            }
        }

        List<double> scoreList;
        public List<double> ScoreList
        {
            get { return scoreList; }
            set
            {
                if (scoreList == value)
                    return;
                scoreList = value;
                OnPropertyChanged(nameof(ScoreList));
            }
        }


        bool isKDB;

        public bool IsKDB
        {
            get { return isKDB; }
            set
            {
                if (isKDB == value)
                    return;

                isKDB = value;
                OnPropertyChanged(nameof(IsKDB));
            }
        }


        /// <summary>
        /// Appends up to the twelve most recent scores to ScoreList without clearing it first; with
        /// 15 scores, indices 3 to 14 are added.
        /// </summary>
        public async Task GetScoreList()
        {
            // An API error shows its messages. WebException and HttpRequestException show a
            // network error. Anything else shows a server error and logs its message.
            try
            {
                var getScoreListResponse = await _service.GetScoreList(SubjectID);
                if (getScoreListResponse.Error == null)
                {
                    double[] scores = getScoreListResponse.Value.ToArray();
                    int length = scores.Length;
                    if (length > 12)
                    {
                        for (int i = length - 12; i < length; ++i)
                        {
                            ScoreList.Add(scores[i]);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < length; ++i)
                        {
                            ScoreList.Add(scores[i]);
                        }
                    }
                }
                else
                    await DisplayApiExceptionToast(getScoreListResponse.Error.Errors);
            }
            catch (WebException) { await DisplayNetworkError(); }
            catch (HttpRequestException) { await DisplayNetworkError(); }
            catch (Exception exp) { await DisplayServerError(); LogMessage.Log(exp.Message); }
        }

        /// <summary>
        /// Asks whether the user is KDB for SubjectID. Any failure leaves IsKDB false, with a toast
        /// only for an API error.
        /// </summary>
        public async Task GetKdb()
        {
            try
            {
                var isKDBResponse = await _service_register.IsKDB(SubjectID);
                if (isKDBResponse.Error == null)
                    IsKDB = isKDBResponse.Value;
                else
                {
                    IsKDB = false;
                    await DisplayApiExceptionToast(isKDBResponse.Error.Errors);
                }
            }
            catch (Exception)
            {
                IsKDB = false;
            }
        }


        /// <summary>
        /// Opening an exam clears its new-exam dot, on the server and in the list.
        /// </summary>
        public async Task ClearExamIndicator(string examId)
        {
            try
            {
                var response = await _service.ClearExamIndicator(examId);
                // On an API error the local flags stay as they are.
                if (response.Error != null)
                    return;
                // Id is compared as text. The rows in ExamGroups are these same Exam objects, so
                // the grouped list sees the cleared flag too.
                foreach (var exam in ExamItemList.Where(e => e.Id.ToString() == examId))
                    exam.Indicator = false;
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }
        }

        /// <summary>
        /// Acts only while PageNo is 2, that is while 30 to 59 exams are held. It clears the
        /// indicator of each Freezed exam that still shows one, with one awaited server call at a
        /// time. The local flag drops only when that call succeeds, and any exception is swallowed,
        /// which ends the loop.
        /// </summary>
        public async Task UpdateExamIndicator()
        {
            try
            {
                if (PageNo == 2)
                {
                    foreach (var group in ExamGroups)
                    {
                        foreach (var exam in group)
                        {
                            // Status is a string, so it is matched against the enum member's name.
                            if (exam.Status == EnumExamStatus.Freezed.ToString() && exam.Indicator == true)
                            {
                                var response = await _service.ClearExamIndicator(exam.Id.ToString());
                                if (response.Error == null)
                                {
                                    exam.Indicator = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (WebException)
            {
            }
            catch (HttpRequestException)
            {

            }
            catch (Exception)
            {


            }
        }


        ObservableCollection<ExamGroup> exams;

        /// <summary>
        /// The setter raises ExamsPropertyName. GetExams replaces the whole collection after
        /// sorting, so this notification is what tells bindings about the new order.
        /// </summary>
        public ObservableCollection<ExamGroup> ExamGroups
        {
            get { return exams; }
            set
            {
                if (exams == value)
                    return;

                exams = value;
                OnPropertyChanged(ExamsPropertyName);
            }
        }

        List<Exam> examItemList;

        /// <summary>
        /// PageNo is derived from this list, so replacing the list also announces PageNo.
        /// </summary>
        public List<Exam> ExamItemList
        {
            get { return examItemList; }
            set
            {
                if (examItemList == value)
                    return;
                examItemList = value;
                OnPropertyChanged(nameof(PageNo));
                OnPropertyChanged(nameof(ExamItemList));
            }
        }


        /// <summary>
        /// Marks the exam as submitted with no indicator in the first group that holds it, then
        /// stops. ExamItemList sees the change as well, since it holds the same objects.
        /// </summary>
        public void UpdateExamStatus(string examId)
        {
            foreach (var group in ExamGroups)
            {
                var exam = group.FirstOrDefault(e => e.Id.ToString() == examId);
                if (exam != null)
                {
                    exam.Indicator = false;
                    exam.Status = EnumExamStatus.Submitted.ToString();
                    break;
                }
            }
        }
        /// <summary>
        /// The next page of this type and status; a subject's list replaces it with the subject's
        /// exams.
        /// </summary>
        protected virtual Task<ServiceResponse<IEnumerable<Exam>>> FetchExams(int pageNo)
        {
            // The type as home passes it (EnumExamRequestType: Y exams, P homework), so the list holds what its count counts.
            return _service.GetExamListByType(examType, ExamStatus, pageNo, PAGE_SIZE);
        }

        /// <summary>
        /// Loads the next page and merges it in; IsLoading stays true for the whole call and is
        /// reset in finally whatever happens.
        /// </summary>
        public async Task GetExams()
        {
            try
            {
                IsLoading = true;
                // Uses the same formula as PageNo; for example, 60 held exams ask for page 3.
                int page_no = ExamItemList.Count / PAGE_SIZE + 1;

                var response = await FetchExams(page_no);
                var error = response.Error;
                if (error == null)
                {
                    // Skips exams already held, so a page fetched twice adds no row twice.
                    var page = response.Value.ToArray();
                    var exams = page.Where(e => !ExamItemList.Any(i => i.Id == e.Id)).ToArray();
                    var groups = from e in exams group e by e.YearMonth;

                    foreach (var month in groups)
                    {
                        // The key is the release year followed by the month number without
                        // padding, e.g. March 2023 gives "20233".
                        var group = ExamGroups.FirstOrDefault(m => m.YearMonth == month.Key);

                        // A month not shown yet becomes a new group; otherwise its exams go to the
                        // end of the existing group, with no reordering inside it.
                        if (group == null)
                        {
                            ExamGroups.Add(new ExamGroup(month));
                        }
                        else
                        {
                            foreach (var item in month)
                            {
                                group.Add(item);
                            }
                        }
                    }
                    // Only the new exams are added, so the count, and with it the next page
                    // number, grows by the number that were actually new.
                    ExamItemList.AddRange(exams);
                    // AddRange changes the count without going through the ExamItemList setter, so
                    // PageNo is announced here by hand.
                    OnPropertyChanged(nameof(PageNo));

                    // Each group is ranked by its latest Releasedate, newest first; a group whose
                    // newest exam is from March comes before one whose newest is from January.
                    var examGroups = ExamGroups.OrderByDescending(e => e.First(ee => ee.Releasedate == e.Max(f => f.Releasedate)).Releasedate).ToList();

                    // A new collection replaces the old one, so the setter raises a single change
                    // for the reordered groups.
                    ExamGroups = new ObservableCollection<ExamGroup>(examGroups);

                    // Uses the page length before duplicates are dropped: 30 rows keep paging
                    // open, while 12 or 0 close it.
                    IsLoadedAllItems = page.Length == 0 || page.Length < PAGE_SIZE;
                }
                else
                    await DisplayApiExceptionToast(error.Errors);
            }
            catch (WebException)
            {
                await DisplayNetworkError();
            }
            catch (HttpRequestException)
            {
                await DisplayNetworkError();
            }
            catch (Exception exp)
            {
                await DisplayServerError();
                LogMessage.Log(exp.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }
    }
}
