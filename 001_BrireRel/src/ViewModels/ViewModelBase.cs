/*
 * Base view model that raises change notifications for its bindable flags and reports errors to
 * the user. IsLoading and Tapped notify only when their value changes. CallAsync wraps a service
 * call: it sets IsLoading for the call's duration, turns an error reply or a thrown exception into
 * an error toast, and returns null in those cases. LoadListAsync builds on it for list results.
 * Alerts go out through MessagingCenter, and toasts go through the notificator resolved from
 * DependencyService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.Network;

namespace BrireRel.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public static string IsLoadingPropertyName = "IsLoading";
        private bool _isLoading;
        private bool _tapped;

        public ViewModelBase()
        {
            // _tapped already starts false, so the equality guard in the setter means no event is
            // raised here.
            Tapped = false;
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                // The guard raises PropertyChanged only on a real change, so setting true twice
                // notifies bindings once.
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged(nameof(IsLoading));
                }
            }
        }

        public bool Tapped
        {
            get
            {
                return _tapped;
            }
            set
            {
                if (_tapped != value)
                {
                    _tapped = value;
                    OnPropertyChanged(nameof(Tapped));
                }
            }
        }

        public void DisplayAlert(string title, string message)
        {
            var args = new[] { title, message };
            // The sender is this instance and the message key is "DisplayAlert"; the payload is a
            // string array with the title at index 0 and the message at 1.
            MessagingCenter.Send(this, "DisplayAlert", args);
        }

        public async Task DisplayToast(ToastNotificationType type, string title, string message)
        {
            var notifier = DependencyService.Get<IToastNotificator>();
            await notifier.Notify(type, title, message, TimeSpan.FromSeconds(3));
        }

        public async Task DisplayApiExceptionToast(IEnumerable<string> errors)
        {
            var builder = new StringBuilder();

            // Each error goes on its own line, so ["A","B"] becomes "A", newline, "B", newline. An
            // empty sequence yields an empty message.
            foreach (string error in errors)
            {
                builder.AppendLine(error);
            }

            await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, builder.ToString());
            LogMessage.Log(builder.ToString());
        }

        public async Task DisplayNetworkError()
        {
            await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_NETWORK);
        }

        public async Task DisplayServerError()
        {
            await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_SERVER);
        }

        /// <summary>
        /// Runs a service call with IsLoading up. On an error reply or an exception it shows the
        /// error and returns null; else the response.
        /// </summary>
        protected async Task<ServiceResponse<T>> CallAsync<T>(Func<Task<ServiceResponse<T>>> call)
        {
            try
            {
                IsLoading = true;
                var response = await call();
                // Success is judged only by Error being null, and Value may still be null.
                if (response.Error == null)
                    return response;
                // After the toast, control falls through to the final return null.
                await DisplayApiExceptionToast(response.Error.Errors);
            }
            catch (WebException)
            {
                await DisplayNetworkError();
            }
            catch (HttpRequestException)
            {
                await DisplayNetworkError();
            }
            catch (Exception ex)
            {
                // Only the message is logged before the generic server toast is shown.
                LogMessage.Log(ex.Message);
                await DisplayServerError();
            }
            finally
            {
                // This runs on every path, including the early return, so IsLoading is already
                // false when the caller gets the result.
                IsLoading = false;
            }
            return null;
        }

        /// <summary>
        /// A list call through CallAsync: the list, or null after the error was shown.
        /// </summary>
        protected async Task<IEnumerable<T>> LoadListAsync<T>(Func<Task<ServiceResponse<IEnumerable<T>>>> call)
        {
            var response = await CallAsync(call);
            // Null means the error was already shown, which is distinct from an empty list on
            // success.
            return response == null ? null : response.Value;
        }

        #region Implementation of INotifyPropertyChanged

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            // Copying the handler to a local keeps an unsubscribe between the check and the call
            // from causing a null invocation.
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
