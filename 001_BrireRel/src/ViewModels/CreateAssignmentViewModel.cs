/*
 * Drives a page that builds a homework or exam from rows of question type, quantity and
 * per-question score, then submits it to the server. Each add, remove or edit of a row updates
 * TotalValue, which is the sum of Count × Score over the rows. Adds and removes also size
 * ListViewHeight to the row count. AddExamCommand validates the name and rows, sends an ExamNew
 * through IExamService, then pushes the answer setup page with the returned id and drops the first
 * CreateAssignmentPage from the navigation stack. If CurrentExamId was set, that older exam is
 * deleted only after the new one is created. API errors appear as toasts, network failures go
 * through DisplayNetworkError, and anything else is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using Xamarin.Forms;
using Autofac;
using BrireRel.Repository.Implement;
using BrireRel.Repository.Abstract;
using BrireRel.Network;
using BrireRel.Model;
using System.Net;
using Toasts.Forms.Plugin.Abstractions;
using BrireRel.Pages;
using System.Collections.ObjectModel;
using BrireRel.Helpers;
using System.Net.Http;

namespace BrireRel.ViewModels
{
	public class CreateAssignmentViewModel : ViewModelBase
	{
		/// <summary>
		/// Resolved once in the constructor and used for both the create and the delete calls.
		/// </summary>
		private IExamService _service;
		private INavigation _navigation;

		/// <summary>
		/// Each setter in this class returns early when the value is unchanged, so PropertyChanged
		/// fires only on a real change.
		/// </summary>
		public static string HourPropertyName = "Hour";
		int _hour;
		public int Hour
		{
			get { return _hour; }
			set
			{
                if (_hour == value)
				{
					return;
				}
                _hour = value;
				OnPropertyChanged(HourPropertyName);
			}
		}

		public static string MinutePropertyName = "Minute";
		/// <summary>
		/// Combined with Hour into a single minute count when the exam is submitted.
		/// </summary>
		int _minite;
		public int Minute
		{
			get { return _minite; }
			set
			{
                if (_minite == value)
				{
					return;
				}
                _minite = value;
				OnPropertyChanged(MinutePropertyName);
			}
		}

		public static string NamePropertyName = "Name";
		string _name;
		public string Name
		{
			get { return _name; }
			set
			{
				if (string.Equals(_name, value, StringComparison.Ordinal))
				{
					return;
				}
				_name = value;
				OnPropertyChanged(NamePropertyName);
			}
		}

		public static string DescriptionPropertyName = "Description";
		string _desc;
		public string Description
		{
			get { return _desc; }
			set
			{
				if (string.Equals(_desc, value, StringComparison.Ordinal))
				{
					return;
				}
				_desc = value;
				OnPropertyChanged(DescriptionPropertyName);
			}
		}

		public static string CurrentQuestionTypePropertyName = "CurrentQuestionType";
		string _currentQuestionType;
		public string CurrentQuestionType
		{
			get
			{
				return _currentQuestionType;
			}
			set
			{
				if (string.Equals(_currentQuestionType, value, StringComparison.Ordinal))
				{
					return;
				}
				_currentQuestionType = value;
				OnPropertyChanged(CurrentQuestionTypePropertyName);
            }
		}

		public static string CurrentQuestionQuantityPropertyName = "CurrentQuestionQuantity";
		/// <summary>
		/// Quantity and score of the row being composed; both are reset to 0 after each add, and
		/// ValidQuestionInput rejects 0.
		/// </summary>
		int _currentQuestionQuantity;
		public int CurrentQuestionQuantity
		{
			get
			{
				return _currentQuestionQuantity;
			}
			set
			{
				if (_currentQuestionQuantity == value)
				{
					return;
				}
				_currentQuestionQuantity = value;
				OnPropertyChanged(CurrentQuestionQuantityPropertyName);
			}
		}

        public static string CurrentQuestionValuePropertyName = "CurrentQuestionValue";
        int _currentQuestionValue;
		public int CurrentQuestionValue
		{
			get
			{
                return _currentQuestionValue;
			}
			set
			{
				if (_currentQuestionValue == value)
				{
					return;
				}
				_currentQuestionValue = value;
				OnPropertyChanged(CurrentQuestionValuePropertyName);
			}
		}

		public static string TotalValuePropertyName = "TotalValue";
		/// <summary>
		/// Most paths rebuild this from all rows, but RemoveQuestion only subtracts the removed
		/// row's share.
		/// </summary>
		int _totalValue;
		public int TotalValue
		{
			get
			{
				return _totalValue;
			}
			set
			{
				if (_totalValue == value)
				{
					return;
				}
				_totalValue = value;
				OnPropertyChanged(TotalValuePropertyName);
			}
		}

		public static string ListViewHeightPropertyName = "ListViewHeight";
        /// <summary>
        /// Row count times ConstantValue.TITLE_LINE_HEIGHT, so three rows give three line heights.
        /// </summary>
        int _height;
		public int ListViewHeight
		{
			get
			{
				return _height;
			}
			set
			{
                if (_height == value)
				{
					return;
				}
                _height = value;
                OnPropertyChanged(ListViewHeightPropertyName);
			}
		}

		EnumExamType _examType;
		public EnumExamType CreateExamType
		{
			get
			{
                return _examType;
			}
			set
			{
				if (_examType == value)
				{
					return;
				}
				_examType = value;
				OnPropertyChanged("CreateExamType");
			}
		}

        ExamNew _exam;
		public ExamNew NewExam
		{
			get
			{
				return _exam;
			}
			set
			{
				if (_exam == value)
				{
					return;
				}
				_exam = value;
				OnPropertyChanged("NewExam");
			}
		}

        /// <summary>
        /// Incremented before each add and never decremented, so UniqueID values start at 1 and a
        /// removed row's id is not handed out again.
        /// </summary>
        int _currentID;
		public int CurrentID
		{
			get { return _currentID; }
			set
			{
                if (_currentID == value)
				{
					return;
				}
                _currentID = value;
				OnPropertyChanged("CurrentID");
			}
		}

        public static string NewExamQuestionsPropertyName = "NewExamQuestions";
		ObservableCollection<ExamNewDetail> _quesions;
		public ObservableCollection<ExamNewDetail> NewExamQuestions
		{
			get
			{
				return _quesions;
			}
			set
			{
				if (_quesions == value)
				{
					return;
				}
				_quesions = value;
				OnPropertyChanged(NewExamQuestionsPropertyName);
			}
		}

		/// <summary>
		/// Only the service is resolved here, and it is taken from AppContainer.Container itself.
		/// Assignments of 0 match the field defaults, so they hit the early return and raise no
		/// notification. The new collection replaces null and does notify.
		/// </summary>
		public CreateAssignmentViewModel(INavigation navigation)
		{
            using (AppContainer.Container.BeginLifetimeScope())
            {
                this._service = AppContainer.Container.Resolve<IExamService>();
                this._navigation = navigation;
            }

			CurrentQuestionValue = 0;
			CurrentQuestionQuantity = 0;
            Hour = 0;
			Minute = 0;
			NewExamQuestions = new ObservableCollection<ExamNewDetail>();
			ListViewHeight = 0;
			CurrentID = 0;
			CreateExamType = EnumExamType.HomeWork;
		}

		/// <summary>
		/// Id of an exam already on the server that this form replaces; it is deleted in
		/// ExecuteAddExamCommand once the new exam is created.
		/// </summary>
		string _currentExamId;
		public string CurrentExamId
		{
			get { return _currentExamId; }
			set
			{
				if (string.Equals(_currentExamId, value, StringComparison.Ordinal))
				{
					return;
				}
				_currentExamId = value;
				OnPropertyChanged("CurrentExamId");
			}
		}

		/// <summary>
		/// Looks up the first row with this UniqueID and does nothing if none is found. Removing a
		/// row with Score 5 and Count 4 lowers TotalValue by 20.
		/// </summary>
		public void RemoveQuestion(int id)
		{
			var q = NewExamQuestions.Where(e => e.UniqueID == id).FirstOrDefault();

            if (q != null)
            {
				NewExamQuestions.Remove(q);
				TotalValue -= q.Score * q.Count;
				ListViewHeight = NewExamQuestions.Count * ConstantValue.TITLE_LINE_HEIGHT;
            }
		}

		/// <summary>
		/// TotalValue is zeroed and re-summed over every row, raising PropertyChanged for each
		/// partial sum. An unknown id changes nothing.
		/// </summary>
		public void ChangeQuestionCount(int id, int count)
		{
			var q = NewExamQuestions.Where(e => e.UniqueID == id).FirstOrDefault();

			if (q != null)
			{
				q.Count = count;
				TotalValue = 0;
                foreach (var item in NewExamQuestions)
				{
					TotalValue += item.Score * item.Count;
				}
			}
		}

        /// <summary>
        /// Same recomputation as ChangeQuestionCount, but for the score.
        /// </summary>
        public void ChangeQuestionScore(int id, int score)
        {
            var q = NewExamQuestions.Where(e => e.UniqueID == id).FirstOrDefault();

            if (q != null)
            {
                q.Score = score;
                TotalValue = 0;

                foreach (var item in NewExamQuestions)
                {
                    TotalValue += item.Score * item.Count;
                }
            }
        }

		#region AddQuestionCommand

        Command addQuestionCommand;
        public const string AddQuestionCommandPropertyName = "AddQuestionCommand";
		/// <summary>
		/// Gets the AddQuestionCommand
		/// </summary>
		public Command AddQuestionCommand
		{
			get
			{
				// Created on first access and cached; the async body catches its own exceptions,
				// so none escape the command.
				return addQuestionCommand ?? (addQuestionCommand = new Command(async () => await ExecuteAddQuestionCommand()));
			}
		}

		protected async Task ExecuteAddQuestionCommand()
		{
			try
			{
                if (await ValidQuestionInput())
                {
					// Incremented before use so the first row gets UniqueID 1.
					CurrentID = CurrentID + 1;

					NewExamQuestions.Add(new ExamNewDetail
                    {
                        UniqueID = CurrentID,
                        QuestionType = CurrentQuestionType,
						Count = CurrentQuestionQuantity,
						Score = CurrentQuestionValue,
                    });

					// Quantity and score are cleared, but CurrentQuestionType stays selected for
					// the next row.
					CurrentQuestionQuantity = 0;
					CurrentQuestionValue = 0;
					ListViewHeight = NewExamQuestions.Count * ConstantValue.TITLE_LINE_HEIGHT;

					// Rows of 3×2 and 5×4 give TotalValue 6 + 20 = 26.
					TotalValue = 0;
					foreach (var item in NewExamQuestions)
					{
                        TotalValue += item.Count * item.Score;
					}
                }
			}
            catch (Exception e)
            {
				LogMessage.Log(e.Message);
			}
		}

        #endregion

        #region AddExamCommand

		Command addExamCommand;
		public const string AddExamCommandPropertyName = "AddExamCommand";
		/// <summary>
		/// Gets the AddExamCommand
		/// </summary>
		public Command AddExamCommand
		{
			get
			{
				return addExamCommand ?? (addExamCommand = new Command(async () => await ExecuteAddExamCommand()));
			}
		}

		protected async Task ExecuteAddExamCommand()
		{
			try
			{
                // Nothing is sent unless there is a name and at least one row.
                if (await ValidExamInput())
                {
                    var response = await _service.CreateExam(new ExamNew
                    {
                        Name = Name,
                        Minites = 60 * Hour + Minute,
                        Content = Description,
                        SubjectId = int.Parse(Settings.UserSubjectIdSettings),
                        ExamType = CreateExamType,
                        ExamDetail = NewExamQuestions.ToList()
                    });

					// On success the answer page gets the server-issued id, and the create page is
					// removed so going back skips it.
					if (response.Error == null)
                    {
						var examId = response.Value;
						await _navigation.PushAsync(new SetupAssignmentAnswerPage(examId));
                        var prepage = _navigation.NavigationStack.FirstOrDefault(p => p is CreateAssignmentPage);
                        if (prepage != null)
						{
							_navigation.RemovePage(prepage);
						}					
					}
                    else
                    {
						await DisplayApiExceptionToast(response.Error.Errors);
                    }

                    // Runs only when creation succeeded, so a failed create never deletes the
                    // older exam. A failed delete only shows a toast and leaves the new exam in
                    // place.
                    if (CurrentExamId != null && response.Error == null)
                    {
                        // if current view model have current assignment id, remove it from server.
                        // Above code have already create an new assignment on server side
                        var serverResposne = await _service.GetDeleteExam(CurrentExamId);

						if (serverResposne.Error != null)
						{
							await DisplayApiExceptionToast(serverResposne.Error.Errors);
						}
					}	
				}
			}
            catch (WebException e)
            {
                // Web and HTTP request failures show the network message instead of being logged.
                await DisplayNetworkError();
			}
			catch (HttpRequestException e)
			{
				await DisplayNetworkError();
			}
			catch (Exception e)
			{
				LogMessage.Log(e.Message);
			}
		}

		#endregion

		/// <summary>
		/// Rejects an empty type or the placeholder label, and a quantity or score of exactly 0.
		/// Negative numbers pass both checks.
		/// </summary>
		public async Task<bool> ValidQuestionInput()
        {
			if (string.IsNullOrEmpty(CurrentQuestionType) || CurrentQuestionType == ConstantValue.LABEL_ASSIGNMENT_QUESTION_TYPE)
			{
				await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_QUESTION_TYPE_UNSELECTED);
				return false;
			}

			if (CurrentQuestionQuantity == 0 || CurrentQuestionValue == 0)
			{
				await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_QUESTION_VALUE_NOTZERO);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Whitespace-only names pass IsNullOrEmpty. Hour and Minute are not checked, so a duration
		/// of 0 minutes is accepted.
		/// </summary>
		public async Task<bool> ValidExamInput()
		{
			if (string.IsNullOrEmpty(Name))
			{
				await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_EXAM_NAME);
				return false;
			}

			if (NewExamQuestions.Count == 0)
			{
				await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_QUESTION_TYPE);
				return false;
			}

			return true;
		}
	}
}
