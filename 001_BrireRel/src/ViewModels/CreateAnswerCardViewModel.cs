/*
 * Builds an answer card for one subject: the user sets a name, description and time, then adds
 * rows that each pair a question type with a question count and a score per question. The rows
 * live in one observable collection that the add, delete and submit steps all read, and TotalScore
 * is recomputed after each change to them. Submit checks the name and the rows, builds the
 * request, sends it to one of two service calls and pops the page when a response comes back.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Xamarin.Forms;
using Toasts.Forms.Plugin.Abstractions;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.Repository.Abstract;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// A class representative's answer card (新建/编辑答题卡): name, description, time, and one row
    /// per question type with its count and score per question. ExamId 0 means a new card.
    /// </summary>
    public class CreateAnswerCardViewModel : ViewModelBase
    {
        public static string ExamNamePropertyName = "ExamName";
        public static string DescriptionPropertyName = "Description";
        public static string HourPropertyName = "Hour";
        public static string MinutePropertyName = "Minute";
        public static string ExamDetailsPropertyName = "ExamDetails";
        public static string TotalScorePropertyName = "TotalScore";
        public static string QuestionCountPropertyName = "QuestionCount";
        public static string QuestionValuePropertyName = "QuestionValue";
        public static string AddingQuestionPropertyName = "AddingQuestion";
        public static string AddingQuestionDetailPropertyName = "AddingQuestionDetail";

        private readonly IExamService _service;
        private readonly INavigation _navigation;

        public CreateAnswerCardViewModel(INavigation navigation)
        {
            // The service is resolved from AppContainer inside a lifetime scope that ends right
            // after; the instance stays in a readonly field for the view model's lifetime.
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _service = AppContainer.Container.Resolve<IExamService>();
            }
            _navigation = navigation;
            // Starting with an empty collection lets AddQuestion, DeleteQuestion and the submit
            // checks use ExamDetails directly, and the setter sets TotalScore to 0.
            ExamDetails = new ObservableCollection<ExamNewDetail>();
            // The add-type link shows first, while the detail block stays hidden because
            // AddingQuestionDetail is still false.
            AddingQuestion = true;
        }

        #region Properties

        /// <summary>
        /// Sent as the card's Id on submit, and it also picks between the save and update calls.
        /// </summary>
        public int ExamId { get; set; }

        /// <summary>
        /// Held as text but parsed with int.Parse when the card is submitted.
        /// </summary>
        public string SubjectId { get; set; }

        string examName;
        public string ExamName
        {
            get { return examName; }
            set { if (examName != value) { examName = value; OnPropertyChanged(ExamNamePropertyName); } }
        }

        string description;
        public string Description
        {
            get { return description; }
            set { if (description != value) { description = value; OnPropertyChanged(DescriptionPropertyName); } }
        }

        int hour;
        public int Hour
        {
            get { return hour; }
            set { if (hour != value) { hour = value; OnPropertyChanged(HourPropertyName); } }
        }

        int minute;
        public int Minute
        {
            get { return minute; }
            set { if (minute != value) { minute = value; OnPropertyChanged(MinutePropertyName); } }
        }

        ObservableCollection<ExamNewDetail> examDetails;
        /// <summary>
        /// Setting it recomputes TotalScore from the rows.
        /// </summary>
        public ObservableCollection<ExamNewDetail> ExamDetails
        {
            get { return examDetails; }
            set
            {
                if (examDetails == value)
                    return;
                examDetails = value;
                OnPropertyChanged(ExamDetailsPropertyName);
                UpdateTotalScore();
            }
        }

        int totalScore;
        public int TotalScore
        {
            get { return totalScore; }
            set { if (totalScore != value) { totalScore = value; OnPropertyChanged(TotalScorePropertyName); } }
        }

        /// <summary>
        /// The type that AddQuestion and DeleteQuestion match rows against by string equality.
        /// </summary>
        public string SelectedQuestionType { get; set; }

        int questionCount;
        public int QuestionCount
        {
            get { return questionCount; }
            set { if (questionCount != value) { questionCount = value; OnPropertyChanged(QuestionCountPropertyName); } }
        }

        int questionValue;
        public int QuestionValue
        {
            get { return questionValue; }
            set { if (questionValue != value) { questionValue = value; OnPropertyChanged(QuestionValuePropertyName); } }
        }

        bool addingQuestion;
        /// <summary>
        /// The 添加题型 link shows; AddingQuestionDetail is always its opposite.
        /// </summary>
        public bool AddingQuestion
        {
            get { return addingQuestion; }
            set { if (addingQuestion != value) { addingQuestion = value; OnPropertyChanged(AddingQuestionPropertyName); } }
        }

        bool addingQuestionDetail;
        public bool AddingQuestionDetail
        {
            get { return addingQuestionDetail; }
            set { if (addingQuestionDetail != value) { addingQuestionDetail = value; OnPropertyChanged(AddingQuestionDetailPropertyName); } }
        }

        #endregion

        #region -/+ (none goes below 0; minutes stay under 60)

        /// <summary>
        /// Hour, QuestionCount and QuestionValue have no upper limit; 59 minutes plus one stays 59
        /// and does not carry into Hour.
        /// </summary>
        public void MiniusHour() { if (Hour > 0) Hour--; }
        public void PlusHour() { Hour++; }
        public void MinisMinute() { if (Minute > 0) Minute--; }
        public void PlusMinute() { if (Minute < 59) Minute++; }
        public void MiniusQuestionCount() { if (QuestionCount > 0) QuestionCount--; }
        public void PlusQuestionCount() { QuestionCount++; }
        public void MiniusQuestionValue() { if (QuestionValue > 0) QuestionValue--; }
        public void PlusQuestionValue() { QuestionValue++; }

        #endregion

        void UpdateTotalScore()
        {
            // Sums count times score over the rows: a row of 10 questions at 2 points and a row of
            // 5 at 4 give 20 + 20 = 40; no rows or a null collection give 0.
            TotalScore = ExamDetails == null ? 0 : (int)ExamDetails.Sum(d => d.Count * d.Score);
        }

        /// <summary>
        /// Adds the selected type's row, or updates it when the type has one (one row a type), and
        /// closes the detail block. A zero count or score is refused.
        /// </summary>
        public async Task AddQuestion()
        {
            // The zero check comes before the type check, so a zero count shows a toast even with
            // no type selected, while a valid count with no type returns silently and keeps the
            // entered values.
            if (QuestionCount <= 0 || QuestionValue <= 0)
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_INVALID_ZERO);
                return;
            }
            if (string.IsNullOrEmpty(SelectedQuestionType))
                return;

            // Re-adding a type replaces its row rather than adding to it: a row of 5 questions at
            // 2 points, updated with 3 at 4, becomes 3 at 4, not 8 questions.
            var row = ExamDetails.FirstOrDefault(d => d.QuestionType == SelectedQuestionType);
            if (row == null)
                ExamDetails.Add(new ExamNewDetail { QuestionType = SelectedQuestionType, Count = QuestionCount, Score = QuestionValue });
            else
            {
                row.Count = QuestionCount;
                row.Score = QuestionValue;
            }
            // Adding to the collection or changing Count and Score on an existing row does not go
            // through the ExamDetails setter, so the total is recomputed here.
            UpdateTotalScore();
            // The entry fields reset to 0 so the next type starts fresh, and the detail block
            // closes back to the add link.
            QuestionCount = 0;
            QuestionValue = 0;
            AddingQuestionDetail = false;
            AddingQuestion = true;
        }

        /// <summary>
        /// Removes the selected type's row.
        /// </summary>
        public void DeleteQuestion()
        {
            var row = ExamDetails.FirstOrDefault(d => d.QuestionType == SelectedQuestionType);
            if (row != null)
                ExamDetails.Remove(row);
            // Runs even when no row matched, in which case the total stays the same.
            UpdateTotalScore();
        }

        Command submitCommand;
        public Command SubmitCommand
        {
            // Created on first read and reused afterwards.
            get { return submitCommand ?? (submitCommand = new Command(async () => await ExecuteSubmitCommand())); }
        }

        /// <summary>
        /// 保存: creates the card (/Exam/CreateExam) or updates it (/Exam/kdbEditExam), then returns
        /// to the list.
        /// </summary>
        async Task ExecuteSubmitCommand()
        {
            if (string.IsNullOrWhiteSpace(ExamName))
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_EXAM_NAME);
                return;
            }
            // Both checks run before any request, so an empty name or a card with no rows never
            // reaches the service.
            if (ExamDetails.Count == 0)
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_QUESTION_VALUE);
                return;
            }

            // Built inside the call, so a bad subject id is shown as an error too.
            var response = await CallAsync(() =>
            {
                // Time is sent in minutes: 1 hour 30 minutes gives 1 * 60 + 30 = 90. The rows are
                // copied into a new list for the request.
                var exam = new ExamNew
                {
                    Id = ExamId,
                    Name = ExamName,
                    Content = Description,
                    SubjectId = int.Parse(SubjectId),
                    Minites = Hour * 60 + Minute,
                    TotalValue = TotalScore,
                    ExamDetail = ExamDetails.ToList()
                };
                return ExamId == 0 ? _service.SaveExam(exam) : _service.KdbUpdateExam(exam);
            });
            // The page is left only when CallAsync returns a response; otherwise the form stays
            // open with the entered values.
            if (response != null)
                await _navigation.PopAsync();
        }
    }
}
