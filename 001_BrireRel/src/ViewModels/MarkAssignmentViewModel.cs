/*
 * Holds the marking state of one question for the marking page. It loads every student's answer
 * row through IExamService, orders those rows, and derives grade-band counts and an average score
 * from their scores. LoadQuestions fills MarkQuestionList, QuestionValue and the question content,
 * then calls CalculateScore, so the statistics rely on those values being set first.
 * SaveAllQuestions sends back only the Draft rows that carry a nonzero score, and
 * AllStudentsMarked reports whether any such row remains. Setters raise notifications for
 * themselves and for the display strings derived from them, and network or server failures become
 * toasts rather than exceptions.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.Network;
using BrireRel.Repository.Abstract;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Forms;

namespace BrireRel.ViewModels
{
    public class MarkAssignmentViewModel : ViewModelBase
    {
        /// <summary>
        /// Both services are resolved once in the constructor and kept for the life of the view
        /// model; every load, save and image fetch in this class goes through one of them.
        /// </summary>
        private IExamService _service;
        private IImageService _image_service;

        public MarkAssignmentViewModel(INavigation navigation)
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _service = AppContainer.Container.Resolve<IExamService>();
                _image_service = AppContainer.Container.Resolve<IImageService>();
            }

        }

        #region Properties

        /// <summary>
        /// Exam (作业)的Id
        /// </summary>
        /// <value>The exam identifier.</value>
        public string ExamId
        {
            get { return _ExamId; }
            set
            {
                // Ordinal comparison: a change of case alone counts as a new value and raises a
                // notification, while an equal value returns early and raises none.
                if (string.Equals(_ExamId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _ExamId = value;
                OnPropertyChanged("ExamId");
            }
        }

        /// <summary>
        /// 题目的类型
        /// </summary>
        /// <value>The type of the question.</value>
        /// <remarks>应该使用 Enum <see cref="BrireRel.Model.EnumQuestionType"/></remarks>
        public string QuestionType
        {
            get { return _QuestionType; }
            set
            {
                if (string.Equals(_QuestionType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _QuestionType = value;
                OnPropertyChanged("QuestionType");
            }
        }

        /// <summary>
        /// 题目的分值
        /// </summary>
        /// <value>The question value in string.</value>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        public string QuestionValueInString
        {
            get
            {
                // The label is rebuilt from QuestionValue on every read, so it always follows the
                // number; with a value of 5 it reads the question-value label constant, a space,
                // and 5.
                return ConstantValue.LABEL_QUESTION_VALUE + " " + QuestionValue;
            }

            set
            {
                // The setter stores nothing. It only raises a notification when the given text
                // differs from the derived one, so assigning this property never changes what the
                // getter returns.
                if (string.Equals(QuestionValueInString, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanged("QuestionValueInString");
            }
        }

        /// <summary>
        /// 题目的分值
        /// </summary>
        /// <value>The question value.</value>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        public double QuestionValue
        {
            get { return _QuestionValue; }
            set
            {
                // Exact double comparison: any different value, however small the difference,
                // counts as a change and notifies.
                if (this._QuestionValue == value)
                {
                    return;
                }

                _QuestionValue = value;
                // QuestionValueInString is computed from this value, so its notification is raised
                // as well; without it a bound label would keep showing the old value.
                OnPropertyChanged("QuestionValueInString");
                OnPropertyChanged("QuestionValue");
            }
        }

        /// <summary>
        /// 序号
        /// </summary>
        /// <value>The sequenc no in string.</value>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        public string SequencNoInString
        {
            get
            {
                // Built from SequenceNo on each read, the same way QuestionValueInString is built
                // from QuestionValue; a SequenceNo of 3 reads the question-number label, a space,
                // and 3.
                return ConstantValue.LABEL_QUESTION_NUMBER + " " + SequenceNo;
            }

            set
            {
                // Like QuestionValueInString, the setter stores nothing and only raises a
                // notification when the text differs from the derived one.
                if (string.Equals(SequencNoInString, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanged("SequencNoInString");
            }
        }

        /// <summary>
        /// 序号
        /// </summary>
        /// <value>The sequence no.</value>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        public int SequenceNo
        {
            get { return _SequenceNo; }
            set
            {
                if (this._SequenceNo == value)
                {
                    return;
                }

                _SequenceNo = value;
                // The derived label's notification uses the spelling SequencNoInString, which must
                // match the property name exactly or the label will not refresh.
                OnPropertyChanged("SequencNoInString");
                OnPropertyChanged("SequenceNo");
            }
        }

        /// <summary>
        /// 优秀人数
        /// </summary>
        /// <value>The yx number.</value>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        public int YxNum
        {
            get { return _YxNum; }
            set
            {
                if (this._YxNum == value)
                {
                    return;
                }
                // The three band counters are only written by CalculateScore, which resets them to
                // 0 before counting.
                _YxNum = value;
                OnPropertyChanged("YxNum");
            }
        }

        /// <summary>
        /// 及格人数
        /// </summary>
        /// <value>The jg number.</value>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        public int JgNum
        {
            get { return _JgNum; }
            set
            {
                if (this._JgNum == value)
                {
                    return;
                }

                _JgNum = value;
                OnPropertyChanged("JgNum");
            }
        }

        /// <summary>
        /// 不及格人数
        /// </summary>
        /// <value>The bjg number.</value>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        public int BjgNum
        {
            get { return _BjgNum; }
            set
            {
                if (this._BjgNum == value)
                {
                    return;
                }

                _BjgNum = value;
                OnPropertyChanged("BjgNum");
            }
        }

        /// <summary>
        /// 题目内容
        /// </summary>
        /// <value>The content.</value>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        public string Content
        {
            get { return _Content; }
            set
            {
                if (string.Equals(_Content, value, StringComparison.Ordinal))
                {
                    return;
                }

                _Content = value;
                // QuestionSource builds its HTML from Content, so the web view is told to re-read
                // it whenever the content changes.
                OnPropertyChanged("QuestionSource");
                OnPropertyChanged("Content");
            }
        }

        /// <summary>
        /// These strings must equal the names passed to OnPropertyChanged;
        /// SequenceNoInStringPropertyName holds the property's real spelling, SequencNoInString,
        /// and renaming either side alone would make them stop matching.
        /// </summary>
        public static string QuestionTypePropertyName = "QuestionType";
        public static string QuestionValueInStringPropertyName = "QuestionValueInString";
        public static string QuestionValuePropertyName = "QuestionValue";
        public static string SequenceNoInStringPropertyName = "SequencNoInString";
        public static string AverageScorePropertyName = "AverageScore";
        public static string AverageScoreInPerPropertyName = "AverageScoreInPer";
        public static string QuestionSourcePropertyName = "QuestionSource";

        /// <summary>
        /// 题目的平均分
        /// </summary>
        /// <value>The average score.</value>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        public int AverageScore
        {
            get { return _AverageScore; }
            set
            {
                if (this._AverageScore == value)
                {
                    return;
                }

                _AverageScore = value;
                // AverageScoreInPer is formatted from this value, so it is notified alongside it.
                OnPropertyChanged("AverageScoreInPer");
                OnPropertyChanged("AverageScore");
            }
        }

        /// <summary>
        /// 题目的平均分
        /// </summary>
        /// <value>The average score in per.</value>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        public string AverageScoreInPer
        {
            get
            {
                // Shows the whole-number average with a percent sign, so 66 becomes "66 %".
                // AverageScore already holds a percentage of QuestionValue, as computed in
                // CalculateScore.
                return AverageScore + " %";
            }

            set
            {
                if (string.Equals(AverageScoreInPer, value, StringComparison.Ordinal))
                {
                    return;
                }

                // As with the other derived strings, nothing is stored; only a notification is
                // raised.
                OnPropertyChanged("AverageScoreInPer");
            }
        }

        /// <summary>
        /// 题目的内容Html
        /// </summary>
        /// <value>The question source.</value>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        public WebViewSource QuestionSource
        {
            get
            {
                // A new HtmlWebViewSource is created on each read. When Content is null, a fixed
                // placeholder paragraph is shown instead of an empty page.
                return new HtmlWebViewSource
                {
                    Html = Content ?? "<p>查看作业试卷</p>"
                };
            }
        }

        /// <summary>
        /// 每道题的批改信息
        /// </summary>
        /// <value>The mark question list.</value>
        public MarkQuestionAnswerDetail[] MarkQuestionList 
        {
            get { return _MarkQuestionList; } 
            set
            {
                // There is no equality guard: every assignment, even of the same array, raises
                // notifications. AllStudentsMarked is notified too because it is computed from
                // this list.
                _MarkQuestionList = value;
                OnPropertyChanged("AllStudentsMarked");
                OnPropertyChanged("MarkQuestionList");
            }
        }

        /// <summary>
        /// 当前MarkID
        /// </summary>
        /// <value>The current mark identifier.</value>
        public int CurrentMarkID
        {
            get { return _CurrentMarkID; }
            set
            {
                if (_CurrentMarkID == value)
                {
                    return;
                }

                _CurrentMarkID = value;
                OnPropertyChanged("CurrentMarkID");
            }
        }

        /// <summary>
        /// 当前分数
        /// </summary>
        /// <value>The current score.</value>
        public double CurrentScore
        {
            // Exact double comparison, as with QuestionValue.
            get { return _CurrentScore; }
            set
            {
                if (_CurrentScore == value)
                {
                    return;
                }

                _CurrentScore = value;
                OnPropertyChanged("CurrentScore");
            }
        }

        /// <summary>
        /// 上一个MarkId
        /// </summary>
        /// <value>The id of the previous mark.</value>
        public int PreviousMarkID
        {
            get { return _PreviousMarkID; }
            set
            {
                if (_PreviousMarkID == value)
                {
                    return;
                }

                _PreviousMarkID = value;
                OnPropertyChanged("PreviousMarkID");
            }
        }

        /// <summary>
        /// 当前的批改信息
        /// </summary>
        /// <value>The current mark.</value>
        public MarkQuestionAnswerDetail CurrentMarkQuestion
        {
            get { return _CurrentMarkQuestion; }
            set
            {
                // An equal value returns early and raises no notification.
                if (_CurrentMarkQuestion == value)
                {
                    return;
                }

                _CurrentMarkQuestion = value;
                OnPropertyChanged("CurrentMarkQuestion");
            }
        }

        /// <summary>
        /// 下一题的id
        /// </summary>
        /// <value>The next identifier.</value>
        public int NextId
        {
            get { return _NextId; }
            set
            {
                if (_NextId == value)
                {
                    return;
                }

                _NextId = value;
                OnPropertyChanged("NextId");
            }
        }

        /// <summary>
        /// 上一题的id
        /// </summary>
        /// <value>The previous identifier.</value>
        public int PrevId
        {
            get { return _PrevId; }
            set
            {
                if (_PrevId == value)
                {
                    return;
                }

                _PrevId = value;
                OnPropertyChanged("PrevId");
            }
        }

        /// <summary>
        /// 属性变更通知器方法 - 如果所有的学生都批改过了，将会检查 Status 等于 "N"，一次通知 <see cref="BrireRel.ViewModels.MarkAssignmentDetailViewModel"/> 
        /// </summary>
        /// <value><c>true</c> if all students marked; otherwise, <c>false</c>.</value>
        public bool AllStudentsMarked
        {
            get
            {
                // Counts rows that are still Draft yet already hold a nonzero score, and returns
                // true when there are none. Rows scored 0 are ignored, so a list made only of
                // unscored Draft rows also reports true. Reading this while MarkQuestionList is
                // null throws from ToList.
                var list = MarkQuestionList.ToList();
                var count = list.Where(q => q.Score != 0 && q.Status == EnumMarkSatus.Draft.ToString()).Count();
                return count == 0;
            }

            set
            {
                // The setter stores nothing; the value is always recomputed from the list, and a
                // differing value only raises a notification.
                if (AllStudentsMarked == value)
                {
                    return;
                }

                OnPropertyChanged("AllStudentsMarked");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// 通过批改的结果计算OK: 优秀， OK：及格， 以及平均分
        /// </summary>
        public void CalculateScore()
        {
            // The counters are reset first because the loop only increments them; without the
            // reset, a second call would add to the previous counts.
            JgNum = 0;
            BjgNum = 0;
            YxNum = 0;

            // MarkQuestionList must already be set; LoadQuestions assigns it before calling this
            // method.
            var list = MarkQuestionList.ToList();
            var markableCount = 0;
            double totalScore = 0;

            foreach (var question in list)
            {
                // A score of 0 is treated as not yet scored. Such a row counts in no band and is
                // left out of markableCount, the divisor of the average.
                if (question.Score == 0)
                {
                    continue;
                }

                // 计算状态 
                markableCount++;

                // 总分记录在每个问题
                totalScore += question.Score;

                // 优秀，OK，不合格
                double percent = question.Score * 100 / QuestionValue;
                // percent is the score as a share of the question's full value. With QuestionValue
                // 10, a score of 9 gives 90 (excellent), 6 gives 60 (pass) and 5 gives 50 (fail);
                // both bounds, 90 and 60, are inclusive.
                if (percent >= 90)
                {
                    YxNum += 1;
                }
                else if (percent >= 60)
                {
                    JgNum += 1;
                }
                else
                {
                    BjgNum += 1;
                }
            }

            // Worked example: QuestionValue 10 and scores 9, 6, 5 and 0 give markableCount 3 and
            // totalScore 20, so 20 * 100 / 10 / 3 is 66.67, which the int cast truncates to 66.
            // The guard stops a list with no scored row from dividing by zero and yields 0
            // instead.
            if (markableCount != 0)
            {
                AverageScore = (int)((totalScore) * 100 / QuestionValue / markableCount);
            }
            else
            {
                AverageScore = 0;
            }
        }

        /// <summary>
        /// Sends only the rows that are still Draft and carry a nonzero score, the same rows
        /// AllStudentsMarked counts. Neither MarkQuestionList nor the statistics are changed here,
        /// and the returned task completes normally whether the save succeeded or not.
        /// </summary>
        public async Task SaveAllQuestions() 
        {

            try
            {
                // If MarkQuestionList is null, Where throws here, and the general catch below logs
                // the exception and shows the server-error toast.
                var request = new MarkQuestionDetail()
                {
                    QuestionType = QuestionType,
                    AnswerDetails =
                        MarkQuestionList.Where(
                            q => q.Score != 0 && q.Status == EnumMarkSatus.Draft.ToString()).ToList(),
                };

                var created = await _service.SaveMarkExamQuestion(request);

                // A non-null Error on the result is shown as a toast listing its errors, and the
                // method ends there.
                if (created.Error != null)
                {
                    await DisplayApiExceptionToast(created.Error.Errors);
                    return;
                }                
            }
            catch (WebException ex)
            {
                // WebException and HttpRequestException both map to the same network-error
                // message; any other exception is logged first and then reported as a server
                // error.
                await DisplayNetworkError();
            }
            catch (HttpRequestException ex)
            {
                await DisplayNetworkError();
            }                    
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
                await DisplayServerError();
            }
        }

        /// <summary>
        /// 读取还未批改学生
        /// </summary>
        public async Task LoadQuestions(int detailID)
        {
            try
            {
                // A null response, or one carrying an Error, leaves every property as it was and
                // shows no message.
                var response = await _service.GetMarkQuestionAnswerDetail(detailID);

                if (response != null && response.Error == null)
                {
                    var detail = response.Value;
                    
                    // 初始化 Collection Items

                    var markList = detail.AnswerDetails.Where(m => m.Status == EnumMarkSatus.Draft.ToString()).ToArray();
                    // The Draft rows still to be marked come first, then the Marked rows, so
                    // SaveAllQuestions and AllStudentsMarked see the Draft rows and CalculateScore
                    // counts every scored row.
                    MarkQuestionList = markList.Concat(detail.AnswerDetails.Where(q => q.Status == EnumMarkSatus.Marked.ToString())).ToArray();
                    
                    // Rows whose Status is neither Draft nor Marked were left out of
                    // MarkQuestionList above. The question's type, full value, HTML body and
                    // number come from the same response.
                    QuestionType = detail.QuestionType;
                    // QuestionValue must be in place before CalculateScore runs below, because
                    // every percentage and the average are divided by it.
                    QuestionValue = detail.QuestionValue;

                    Content = detail.AnswerQuestionBody;
                    SequenceNo = detail.SequenceNo;

                    // The statistics are recomputed last, once the list and the question value are
                    // both set.
                    CalculateScore();
                } 
            }
            catch (WebException ex)
            {
                await DisplayNetworkError();
            }
            catch (HttpRequestException ex)
            {
                await DisplayNetworkError();
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
                // Unlike SaveAllQuestions, this fallback builds its server-error toast directly
                // from the alert constants.
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_SERVER);
            }
        }

        /// <summary>
        /// Returns the image bytes, or null when the service reports an Error or any exception is
        /// caught, so callers must handle null. Failures also show the same network or server
        /// toasts as the other methods.
        /// </summary>
        public async Task<byte[]> FetchImageAsync(string url)
        {
            byte[] imageBytes = null;
            try
            {
                var response = await _image_service.FetchImage(url);
                
                if (response.Error == null)
                {
                    imageBytes = response.Value;
                }
            }
            catch (WebException ex)
            {
                await DisplayNetworkError();
            }
            catch (HttpRequestException ex)
            {
                await DisplayNetworkError();
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_SERVER);
            }

            // imageBytes stays null unless the fetch completed without an Error.
            return imageBytes;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Exam (作业)的Id
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _ExamId;

        /// <summary>
        /// 题目的类型
        /// </summary>
        /// <remarks>应该使用 Enum <see cref="BrireRel.Model.EnumQuestionType"/></remarks>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _QuestionType;

        /// <summary>
        /// 题目的分值
        /// </summary>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _QuestionValue;

        /// <summary>
        /// 序号
        /// </summary>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _SequenceNo;

        /// <summary>
        /// 优秀人数
        /// </summary>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _YxNum;

        /// <summary>
        /// 及格人数
        /// </summary>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _JgNum;

        /// <summary>
        /// 不及格人数
        /// </summary>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _BjgNum;

        /// <summary>
        /// 题目内容
        /// </summary>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Content;

        /// <summary>
        /// 题目的平均分
        /// </summary>
        /// <remarks>用于 <see cref="BrireRel.Views.MarkAssignmentPage"/> Binding 数据源</remarks>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _AverageScore;

        /// <summary>
        /// 所有的 批改 信息
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MarkQuestionAnswerDetail[] _MarkQuestionList;

        /// <summary>
        /// 当前批改 Id;
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _CurrentMarkID;

        /// <summary>
        /// 当前分数
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _CurrentScore;

        /// <summary>
        /// 上一题 批改 Id;
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _PreviousMarkID;

        /// <summary>
        /// 当前 批改 信息;
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MarkQuestionAnswerDetail _CurrentMarkQuestion;

        /// <summary>
        /// 下一题的 Id;
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _NextId;

        /// <summary>
        /// 上一题的 Id;
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _PrevId;
        
        #endregion

    }
}
