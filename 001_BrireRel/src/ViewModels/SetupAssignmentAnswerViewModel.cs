/*
 * Holds the state of a page where answers are set for an exam's questions, and sends them to the
 * exam service. LoadExams fetches every question of ExamId into AllQuestions. LoadExamTypeQuestion
 * picks the group in ExamGroups whose Id equals CurrentTypeId and exposes its questions, row count
 * and question type. SaveAnswers checks that every question has non-empty answers before posting
 * AllQuestions. On success, both SaveAnswers and DeleteExamFromListByExamId pop and remove pages
 * from the navigation stack, and network failures are shown through the base class's toasts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using BrireRel.Model;
using BrireRel.Network;
using BrireRel.Pages;
using BrireRel.Repository.Abstract;
using Refractored.Xam.Settings;
using Xamarin.Forms;
using BrireRel.Helpers;
using Toasts.Forms.Plugin.Abstractions;

namespace BrireRel.ViewModels
{
    public class SetupAssignmentAnswerViewModel : ViewModelBase
    {
        private int _maxRowNumber;
        /// <summary>
        /// Row count for the current group's questions, set by LoadExamTypeQuestion as half the
        /// question count rounded up.
        /// </summary>
        public int MaxRowNumber
        {
            get { return _maxRowNumber; }
            set
            {
                if (_maxRowNumber == value)
                    return;

                _maxRowNumber = value;
                OnPropertyChanged("MaxRowNumber");
            }
        }
        private List<Question> _allQuestions;
        public List<Question> AllQuestions
        {
            get { return _allQuestions; }
            set
            {
                if (_allQuestions == value)
                    return;

                _allQuestions = value;
                OnPropertyChanged("AllQuestions");
            }
        }

        private List<ExamQuestionGroup> _examGroups;
        public List<ExamQuestionGroup> ExamGroups
        {
            get { return _examGroups; }
            set
            {
                if (_examGroups == value)
                    return;

                _examGroups = value;
                OnPropertyChanged("ExamGroups");
            }
        }

        private string _examId;
        public string ExamId
        {
            get { return _examId; }
            set
            {
                // Compared with OrdinalIgnoreCase, so a value differing only in letter case is
                // neither stored nor announced.
                if (String.Equals(_examId, value, StringComparison.OrdinalIgnoreCase))
                    return;

                _examId = value;
                OnPropertyChanged("ExamId");
            }
        }
        private int _currentTypeId;
        public int CurrentTypeId
        {
            get { return _currentTypeId; }
            set
            {
                if (_currentTypeId == value)
                    return;

                _currentTypeId = value;
                OnPropertyChanged("CurrentTypeId");
            }
        }

        private EnumQuestionType _currentQuestionType;
        public EnumQuestionType CurrentQuestionType
        {
            get { return _currentQuestionType; }
            set
            {
                if (_currentQuestionType == value)
                    return;

                _currentQuestionType = value;
                OnPropertyChanged("CurrentQuestionType");
            }
        }


        private List<Question> _currentTypeQuestions;
        public List<Question> CurrentTypeQuestions
        {
            get { return _currentTypeQuestions; }
            set
            {
                if (_currentTypeQuestions == value)
                    return;

                _currentTypeQuestions = value;
                OnPropertyChanged("CurrentTypeQuestions");
            }
        }
        private IExamService _service;
        private INavigation _navigation;
        public SetupAssignmentAnswerViewModel(INavigation navigation)
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                _service = AppContainer.Container.Resolve<BrireRel.Repository.Abstract.IExamService>();
            }

            _navigation = navigation;
            ExamGroups = new List<ExamQuestionGroup>();
            // Starting at 1 means the first LoadExamTypeQuestion looks for the group whose Id is
            // 1; if no such group exists, the question list is left empty.
            this.CurrentTypeId = 1;
            this.MaxRowNumber = 0;
        }

        /// <summary>
        /// Returns true only when every question has a non-null, non-empty Answer list with no null
        /// or empty string in it, and an empty AllQuestions gives true. The inner break leaves only
        /// the answer loop, but the flag stays false for the rest of the outer loop.
        /// </summary>
        private Boolean IsAllQuestionSetAnswer()
        {
            bool isSetAnswer = true;

            foreach (Question q in AllQuestions)
            {
                if (q.Answer == null || q.Answer.Count == 0)
                {
                    isSetAnswer = false;
                    break;
                }
                else
                {
                    foreach (var answer in q.Answer)
                    {
                        if (string.IsNullOrEmpty(answer))
                        {
                            isSetAnswer = false;
                            break;
                        }
                    }
                }
            }

            return isSetAnswer;
        }
        public async Task SaveAnswers()
        {
            // Nothing is sent while any answer is missing; the user only gets an error toast.
            if (!IsAllQuestionSetAnswer())
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_REMINDER_NO_SETUP_QUESTION_ANSWER);
            }
            else
            {
                try
                {
                    ExamSetAnswer answerObj = new ExamSetAnswer();
                    answerObj.ExamId = Int32.Parse(ExamId);
                    // AllQuestions is attached as is, and ExamSetAnswer serializes it under the
                    // key ExamDetails.
                    answerObj.Questions = AllQuestions;

                    ServiceResponse<bool> updateAnswerResponse = await _service.UpdateAnswer(answerObj);
                    // A reply with no Error counts as success; an error reply shows its Errors
                    // list instead of navigating.
                    if (updateAnswerResponse.Error == null)
                    {
                        await DisplayToast(ToastNotificationType.Success, ConstantValue.ALERT_SUCCESS, ConstantValue.ALERT_INFO_EXAM_ANSWER_SAVED);

                        //Move to list page
                        var pagesInStack = _navigation.NavigationStack.ToList();
                        // Loops over a copy of the stack, since PopAsync and RemovePage change the
                        // live stack while it runs. Each ExamListPage met triggers one unanimated
                        // pop, and each SetupAssignmentAnswerPage is removed.
                        foreach (var p in pagesInStack)
                        {
                            if (p is ExamListPage)
                            {
                                await _navigation.PopAsync(false);
                            }

                            if (p is SetupAssignmentAnswerPage)
                                _navigation.RemovePage(p);
                        }

                    }
                    else
                    {
                        await DisplayApiExceptionToast(updateAnswerResponse.Error.Errors);
                    }

                }
                catch (WebException)
                {
                    // WebException and HttpRequestException both show the same network error; any
                    // other exception, such as a FormatException from a non-numeric ExamId, leaves
                    // the method.
                    await DisplayNetworkError();
                }
                catch (HttpRequestException)
                {
                    await DisplayNetworkError();
                }
            }
        }

        /// <summary>
        /// Deletes the exam whose id is ExamId and, on success, shows a toast and unwinds the stack
        /// in the same way as SaveAnswers.
        /// </summary>
        public async Task DeleteExamFromListByExamId()
        {
            try
            {
                ServiceResponse<bool> deleteResponse = await _service.Delete(Int32.Parse(ExamId));
                if (deleteResponse.Error == null)
                {
                    await DisplayToast(ToastNotificationType.Success, ConstantValue.ALERT_SUCCESS, ConstantValue.ALERT_INFO_EXAM_DELETED);

                    //Move to list page
                    var pagesInStack = _navigation.NavigationStack.ToList();
                    foreach (var p in pagesInStack)
                    {
                        if (p is ExamListPage)
                        {
                            await _navigation.PopAsync(false);
                        }

                        if (p is SetupAssignmentAnswerPage)
                            _navigation.RemovePage(p);
                    }
                }
                else
                {
                    await DisplayApiExceptionToast(deleteResponse.Error.Errors);
                }

            }
            catch (WebException)
            {
                await DisplayNetworkError();
            }
            catch (HttpRequestException)
            {
                await DisplayNetworkError();
            }
        }

        public void LoadExamTypeQuestion()
        {
            // Reset first, so when no group has CurrentTypeId the page gets an empty list, while
            // MaxRowNumber and CurrentQuestionType keep their earlier values.
            this.CurrentTypeQuestions = new List<Question>();

            ExamQuestionGroup examGroupCurrent = ExamGroups.Where(e => e.Id == this.CurrentTypeId).FirstOrDefault();
            if (examGroupCurrent != null)
            {
                this.CurrentTypeQuestions = examGroupCurrent.Questions;
                // Dividing by 2d keeps the fraction for Math.Ceiling: 5 questions give 2.5 and so
                // 3 rows, 4 give 2, and 0 give 0.
                this.MaxRowNumber = (int)Math.Ceiling(this.CurrentTypeQuestions.Count / 2d);
                // The group's QuestionType string is parsed ignoring case; one that names no
                // EnumQuestionType member throws.
                this.CurrentQuestionType = (EnumQuestionType)Enum.Parse(typeof(EnumQuestionType),examGroupCurrent.QuestionType,true);
            }
        }


        /// <summary>
        /// Fetches the question list for ExamId and stores it in AllQuestions, leaving AllQuestions
        /// unchanged on any failure.
        /// </summary>
        public async Task LoadExams()
        {
            try
            {
                var response = await _service.GetQuestionList(this.ExamId);

                // An error reply has no Value and throws here; it is shown as a server error.
                this.AllQuestions = response.Value.Questions;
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
        }
    }
}
