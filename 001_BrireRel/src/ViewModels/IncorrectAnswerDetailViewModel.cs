/*
 * Shows one question at a time from an array of saved questions, with a zero-based CurrentCount
 * selecting the current item. Setting QuestionContent also refreshes QuestionSource, which turns
 * that HTML into web view content with server-prefixed image paths. The current item can be copied
 * into a Question or removed on the server, in which case a MessagingCenter message carries it to
 * listeners. FetchImageAsync loads image bytes through the image service. Questions must be set,
 * and CurrentCount must be within it, before ConvertToQuestion or UpdateFavourite runs.
 */
using BrireRel.Model;
using BrireRel.Network;
using BrireRel.Repository.Abstract;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using BrireRel.Helpers;
using Toasts.Forms.Plugin.Abstractions;
using Autofac;

namespace BrireRel.ViewModels
{
    public class IncorrectAnswerDetailViewModel:ViewModelBase
    {
        /// <summary>
        /// These names are passed to OnPropertyChanged. They are public static and not readonly, so
        /// reassigning one changes which property name bindings are told about.
        /// </summary>
        public static string CurrentCountPropertyName = "CurrentCount";
        public static string TotalQuestionNumberPropertyName = "TotalQuestionNumber";
        public static string QuestionContentPropertyName = "QuestionContent";
        public static string QuestionTypePropertyName = "QuestionType";
        public static string CurrentCountDisplayPropertyName = "CurrentCountDisplay";
        public static string QuestionSourcePropertyName = "QuestionSource";
        private IExamService _service;
        private IImageService _service_image;
        public IncorrectAnswerDetailViewModel()
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                // Both services are resolved once here and kept for the life of this view model.
                _service = AppContainer.Container.Resolve<IExamService>();
                _service_image = AppContainer.Container.Resolve<IImageService>();
            }
        }
        FavouriteQuestion[] _Questions;
        public FavouriteQuestion[] Questions
        {
            get { return _Questions; }
            set
            {
                _Questions = value;
                OnPropertyChanged("Questions");
            }
        }

        public Question ConvertToQuestion()
        {
            // Throws if Questions is null or CurrentCount is outside its bounds. In the
            // initializer below, int.Parse throws FormatException when Id is not a whole number.
            FavouriteQuestion question = Questions[CurrentCount];
            Question q = new Question
            {
                ID = int.Parse(question.Id),
                Answer = question.Answer,
                AnswerString = question.AnswerString,
                Content = question.Content,
                CorrectAnswer = question.CorrectAnswer,
                ExamName = question.ExamName,
                IsFavourite = question.IsFavourite,
                QuestionType = question.QuestionType,
                Score = question.Score,
                SValue = question.SValue
            };
            return q;
        }
        #region data binding param
        int _CurrentCount;
        public int CurrentCount
        {
            get { return _CurrentCount; }
            set
            {
                // Setting the same value raises no change notification, so bindings are not
                // refreshed needlessly.
                if (_CurrentCount == value) return;
                _CurrentCount = value;
                OnPropertyChanged(CurrentCountPropertyName);
            }
        }
        int _TotalQuestionNumber;
        public int TotalQuestionNumber
        {
            get { return _TotalQuestionNumber; }
            set
            {
                if (_TotalQuestionNumber == value) return;
                _TotalQuestionNumber = value;
                OnPropertyChanged(TotalQuestionNumberPropertyName);
            }
        }
        string _QuestionContent;
        public string QuestionContent
        {
            get { return _QuestionContent; }
            set
            {
                if (string.Equals(_QuestionContent, value, StringComparison.Ordinal)) return;
                _QuestionContent = value;
                // QuestionSource has no setter and is rebuilt from QuestionContent on every read,
                // so raising it here makes a bound WebView load the new HTML.
                OnPropertyChanged(QuestionSourcePropertyName);
                OnPropertyChanged(QuestionContentPropertyName);
            }
        }
        string _QuestionType;
        public string QuestionType
        {
            get { return _QuestionType; }
            set
            {
                if (string.Equals(_QuestionType, value, StringComparison.Ordinal)) return;
                _QuestionType = value;
                OnPropertyChanged(QuestionTypePropertyName);
            }
        }
        string _CurrentCountDisplay;
        public string CurrentCountDisplay
        {
            get { return _CurrentCountDisplay; }
            set
            {
                if (string.Equals(_CurrentCountDisplay, value, StringComparison.Ordinal)) return;
                _CurrentCountDisplay = value;
                OnPropertyChanged(CurrentCountDisplayPropertyName);
            }
        }
        /// <summary>
        /// Built fresh on every read from the current QuestionContent, so it has no backing field
        /// and raises no change of its own. Image paths get SERVER_HOST in front.
        /// </summary>
        public WebViewSource QuestionSource
        {
            get
            {
                // For example, `<img src="/a.png">` becomes `<img src="` + SERVER_HOST +
                // `/a.png">`. Only `src="` with a double quote is rewritten, and null content
                // gives null Html.
                return new HtmlWebViewSource()
                {
                    Html = QuestionContent?.Replace("src=\"", "src=\"" + ConstantValue.SERVER_HOST),
                };
            }
        }
        /// <summary>
        /// 已掌握: takes the current question out of the book on the server, then tells the list
        /// (MSG_REMOVE_FAVOURITE_LIST). Only WebException and HttpRequestException become a network
        /// notice; any other exception reaches the caller.
        /// </summary>
        public async Task UpdateFavourite()
        {
            try
            {
                // The item is read before the await, so the message names the question that was
                // sent to the server, even if CurrentCount changes during the call.
                var question = Questions[CurrentCount];
                // Passing false clears the flag for this question's Id.
                ServiceResponse<bool> res = await _service.UpdateFavourite(question.Id, false);
                if (res.Error == null)
                    MessagingCenter.Send<IncorrectAnswerDetailViewModel, FavouriteQuestion>(this, ConstantValue.MSG_REMOVE_FAVOURITE_LIST, question);
                else
                    await DisplayApiExceptionToast(res.Error.Errors);
            }
            catch (WebException webExp)
            {
                await DisplayNetworkError();
            }
            catch (HttpRequestException httpExp)
            {
                await DisplayNetworkError();
            }
        }

        public async Task<byte[]> FetchImageAsync(string url)
        {
            // Stays null when the service reports an error or any exception is caught, so callers
            // must handle a null result.
            byte[] image = null;
            try
            {
                ServiceResponse<byte[]> response = await _service_image.FetchImage(url);
                if (response.Error == null)
                    image = response.Value;
            }
            catch (WebException webExp)
            {
                await DisplayNetworkError();
            }
            catch (HttpRequestException httpExp)
            {
                await DisplayNetworkError();
            }
            catch (Exception exp)
            {
                // Any exception other than the two network types is logged and shown as a server
                // error toast instead of reaching the caller.
                LogMessage.Log(exp.Message);
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_SERVER);
            }
            return image;
        }
        #endregion
    }
}
