/*
 * Backs a drawing pad screen. It holds the question being answered, the drawing's bytes and URL,
 * and flags for whether saving is enabled and whether the drawing was submitted. The constructor
 * resolves an IImageService from the app's Autofac container and starts with saving enabled and
 * nothing submitted. UploadImageAsync sends bytes through that service and turns failures into
 * toasts and log lines. DeleteImageAsync takes the drawing's path out of the question's answers
 * and broadcasts the question over MessagingCenter under the drawing-delete key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using BrireRel.Model;
using BrireRel.Repository.Abstract;
using BrireRel.Helpers;
using BrireRel.CustomControls;
using Xamarin.Forms;
using Toasts.Forms.Plugin.Abstractions;
using System.Net;
using System.Net.Http;

namespace BrireRel.ViewModels
{
	public class DrawingPadViewModel : ViewModelBase
	{
		IImageService _service;

		public DrawingPadViewModel ()
		{
            // Resolve is called on the root container, not on the lifetime scope this block opens,
            // so the service is not tied to that scope.
            using (AppContainer.Container.BeginLifetimeScope())
            {
                this._service = AppContainer.Container.Resolve<IImageService>();
            }

            EnableSave = true;
            Submitted = false;
        }

        #region FIELDS
        bool submitted;
        string _url;
        byte[] _bytes;
        Question _question;
        bool _enablesave;
        public static string SubmittedPropertyName = "Submitted";
        #endregion

        #region PROPERTY
        public bool Submitted
        {
            get { return submitted; }
            set
            {
                if (submitted == value)
                    return;

                submitted = value;
                OnPropertyChanged("Submitted");
            }
        }

        public string Url
        {
            get { return _url; }
            set
            {
                if (string.Equals(_url, value))
                    return;

                _url = value;
                OnPropertyChanged("Url");
            }
        }

        /// <summary>
        /// Unlike the other setters this has no equality check, so assigning the same array again
        /// still raises a change.
        /// </summary>
        public byte[] Bytes
        {
            get { return _bytes; }
            set
            {
                _bytes = value;
                OnPropertyChanged("Bytes");
            }
        }

        public Question Question
        {
            get { return _question; }
            set
            {
                // This is a reference comparison, so a different Question instance with equal
                // contents still counts as a change and notifies.
                if ((object)_question == (object)value)
                    return;

                _question = value;
                OnPropertyChanged("Question");
            }
        }

        public bool EnableSave
        {
            get{ return _enablesave; }
            set
            {
                if (_enablesave == value)
                    return;

                _enablesave = value;
                OnPropertyChanged("EnableSave");
            }
        }
        #endregion

        /// <summary>
        /// Uploads the drawing as an answer image and returns the server's path. On a failure it
        /// shows a toast and returns an empty string, so callers should test for empty rather than
        /// null.
        /// </summary>
        public async Task<string> UploadImageAsync(byte[] imageBytes)
        {
            try
            {
                var serviceResponse = await _service.UploadAnswerImage(imageBytes);

                // Success is judged only by Error being null, so a null or empty Value is still
                // returned as a path.
                if (serviceResponse.Error == null)
                {
                    return serviceResponse.Value;
                }

                await DisplayApiExceptionToast(serviceResponse.Error.Errors);
            }
            catch (WebException wex)
            {
                // WebException and HttpRequestException both show the network message, and any
                // other exception shows the server message. Each is logged by its message before
                // falling through to the empty return.
                await DisplayNetworkError();
                LogMessage.Log(wex.Message);
            }
            catch (HttpRequestException hrex)
            {
                await DisplayNetworkError();
                LogMessage.Log(hrex.Message);
            }
            catch (Exception ex)
            {
                await DisplayServerError();
                LogMessage.Log(ex.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// This runs synchronously despite its name. Question must be set, and Url is read only
        /// when Question.Answer is non-null. Every occurrence of the server host is stripped from
        /// Url to get the stored relative path, so host plus path becomes just path, and that entry
        /// is removed. The delete message is sent even when Answer is null.
        /// </summary>
        public void DeleteImageAsync()
        {
            if(Question.Answer != null)
            {
                Question.Answer.Remove(this.Url.Replace(ConstantValue.SERVER_HOST, string.Empty));
            }

            MessagingCenter.Send<DrawingPadViewModel, Question>(this, ConstantValue.MODAL_DRAWING_DELETE, Question);
        }


    }
}
