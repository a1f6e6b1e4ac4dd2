/*
 * Drives a reset-password page. It requests a verification code for the stored user name, runs a
 * 60-second countdown that keeps the request button disabled, and submits the new password
 * together with the code. The register service is resolved in the constructor, and the navigation
 * passed in is used to leave the page after a successful reset. Bound properties raise change
 * notifications only when their value actually changes. The confirm path validates the fields
 * locally before it calls the service, and it reports failures as toasts rather than rethrowing
 * them.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using BrireRel.Model;
using Autofac;
using BrireRel.Repository.Abstract;
using Toasts.Forms.Plugin.Abstractions;
using BrireRel.Network;
using BrireRel.Helpers;

namespace BrireRel.ViewModels
{
    public class ResetPasswordViewModel : ViewModelBase
    {
        protected IRegisterService _service;
        protected INavigation _navigation;
        public const string ConfirmCommandPropertyName = "ConfirmCommand";

        public ResetPasswordViewModel(INavigation navigation)
        {
            // The service comes from AppContainer.Container, and the lifetime scope opened around
            // this statement is disposed as soon as it ends.
            using (var scope = AppContainer.Container.BeginLifetimeScope())
                this._service = AppContainer.Container.Resolve<IRegisterService>();

            this._navigation = navigation;
            // In the starting state the button shows the retrieve label and is enabled, so the
            // first tap can start a countdown.
            RetrieveButtonText = ConstantValue.LABEL_RETRIEVE_VERIFY_CODE;
            RetrieveButtonEnabled = true;
        }

        #region Properties

        private string _VerifyCode;
        public static string VerifyCodePropertyName = "VerifyCode";
        public string VerifyCode
        {
            get { return this._VerifyCode; }
            set
            {
                // Equal text returns early, and this includes two nulls. As a result, bindings get
                // no PropertyChanged for a value that did not change. The other string properties
                // here follow the same pattern.
                if (string.Equals(this._VerifyCode, value, StringComparison.CurrentCulture))
                {
                    return;
                }

                this._VerifyCode = value;
                OnPropertyChanged(VerifyCodePropertyName);
            }
        }
       


        private string _Password;
        public static string PasswordPropertyName = "Password";
        public string Password
        {
            get { return this._Password; }
            set
            {
                // Password and ConfirmPassword are only compared against each other in IsValid,
                // not while they are being set.
                if (string.Equals(this._Password, value, StringComparison.CurrentCulture))
                {
                    return;
                }

                this._Password = value;
                OnPropertyChanged(PasswordPropertyName);
            }
        }

        private string _ConfirmPassword;
        public static string ConfirmPasswordPropertyName = "ConfirmPassword";
        public string ConfirmPassword
        {
            get { return this._ConfirmPassword; }
            set
            {
                if (string.Equals(this._ConfirmPassword, value, StringComparison.CurrentCulture))
                {
                    return;
                }

                this._ConfirmPassword = value;
                OnPropertyChanged(ConfirmPasswordPropertyName);

            }
        }






        private string _RetrieveButtonText;
        public static string RetrieveButtonTextPropertyName = "RetrieveButtonText";
        public string RetrieveButtonText
        {
            get { return this._RetrieveButtonText; }
            set
            {
                if (string.Equals(this._RetrieveButtonText, value, StringComparison.CurrentCulture))
                {
                    return;
                }

                this._RetrieveButtonText = value;
                OnPropertyChanged(RetrieveButtonTextPropertyName);
            }
        }


        private bool _RetrieveButtonEnabled;
        public static string RetrieveButtonEnabledPropertyName = "RetrieveButtonEnabled";
        /// <summary>
        /// This flag is the only thing that stops repeated code requests. StartTimer clears it, and
        /// the timer callback sets it again when the countdown reaches zero.
        /// </summary>
        public bool RetrieveButtonEnabled
        {
            get { return this._RetrieveButtonEnabled; }
            set
            {
                if (this._RetrieveButtonEnabled == value)
                {
                    return;
                }

                this._RetrieveButtonEnabled = value;
                OnPropertyChanged(RetrieveButtonEnabledPropertyName);
            }
        }

        private string _Time;
        public static string TimePropertyName = "Time";
        /// <summary>
        /// Holds the remaining seconds as text while the countdown runs. It is null before the
        /// first countdown and empty after each one finishes.
        /// </summary>
        public string Time
        {
            get { return this._Time; }
            set
            {
                if (string.Equals(this._Time, value, StringComparison.CurrentCulture))
                {
                    return;
                }

                this._Time = value;
                OnPropertyChanged(TimePropertyName);
            }
        }


        #endregion

        #region Command Properties

        private Command retrieveCodeCommand;
        public static string retrieveCodeCommandPropetyName = "RetrieveCodeCommand";
        public Command RetrieveCodeCommand
        {
            get
            {
                // The command is created on first access and then cached, so every binding shares
                // the same Command instance.
                return retrieveCodeCommand ??
                       (retrieveCodeCommand = new Command(async () => await ExecuteRetrieveCode()));
            }
        }

        public virtual async Task ExecuteRetrieveCode()
        {
            try
            {
                // While a countdown is running the flag is false, so a tap does nothing and sends
                // no request.
                if (this.RetrieveButtonEnabled)
                {
                    // The countdown starts before the request is sent. The button therefore stays
                    // locked for the full 60 seconds even when the request fails.
                    StartTimer();

                    // The code is requested for the user name held in Settings, not for anything
                    // entered on this page.
                    var response = await _service.RetrieveCode(Settings.UserNameSettings);
                    if (response.Error != null)
                    {
                        // Only failures produce a toast, using the server's error list. A
                        // successful request shows no message.
                        await DisplayApiExceptionToast(response.Error.Errors);
                        
                    }
                }

            }
            catch (WebException webException)
            {
                // Network exceptions show the network toast. Any other exception is only logged,
                // and the user sees nothing.
                await DisplayNetworkError();
            }
            catch (HttpRequestException httpRequestException)
            {
                await DisplayNetworkError();
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }
        }

        /// <summary>
        /// Device.StartTimer runs the callback about once a second for as long as it returns true.
        /// For example, count starts at 60, the first tick shows "59", and on the sixtieth tick
        /// count reaches 0. At that point Time is cleared, the button is re-enabled, and returning
        /// false stops the timer.
        /// </summary>
        public void StartTimer()
        {
            try
            {
                if (this.RetrieveButtonEnabled == false)
                {
                    return;
                }

                int count = 60;
                // Disabled at once, so a second tap cannot start a second countdown and request.
                this.RetrieveButtonEnabled = false;

                Device.StartTimer(TimeSpan.FromSeconds(1.0), () =>
                {
                    // The disabled state is reapplied on every tick in case something re-enabled
                    // the button mid-countdown. When the flag is already false, the setter raises
                    // nothing.
                    this.RetrieveButtonEnabled = false;
                    count--;
                    // Adding string.Empty turns the int into text, so the bound label shows, for
                    // example, "42".
                    Time = count + string.Empty;

                    if (count == 0)
                    {
                        Time = string.Empty;
                        this.RetrieveButtonEnabled = true;
                        return false;
                    }

                    return true;
                });
            }
            catch (Exception exc)
            {
                LogMessage.Log(exc.Message);
            }

        }

        /// <summary>
        /// Sends the same request as ExecuteRetrieveCode but skips both the button check and the
        /// countdown. Network failures are shown through DisplayToast directly.
        /// </summary>
        public async Task RetrieveCode()
        {
            try
            {
                var response = await _service.RetrieveCode(Settings.UserNameSettings);
                if (response.Error != null)
                {
                    await this.DisplayApiExceptionToast(response.Error.Errors);
                }
            }
            catch (WebException webException)
            {
                await this.DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_NETWORK);
            }
            catch (HttpRequestException httpRequestException)
            {
                await this.DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_NETWORK);
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }
        }


        #endregion

        #region Command Properties

        private Command confirmCommand;
        public Command ConfirmCommand
        {
            get
            {
                // The command is cached after first access, in the same way as
                // RetrieveCodeCommand.
                return confirmCommand ??
                       (confirmCommand = new Command(async () => await ExecuteConfirmCommand()));
            }
        }


        protected virtual async Task ExecuteConfirmCommand()
        {
            try
            {
                // IsValid shows its own toast on failure, so nothing further happens here when it
                // returns false.
                var valid = await IsValid();
                if (valid)
                {
                    bool isSuccess = false;
                    // Only Value == true counts as success. A false result shows the server's
                    // errors when they are present and otherwise the network message. A null
                    // response shows the unknown-error message.
                    ServiceResponse<bool> response = await _service.ResetPassword(Settings.UserNameSettings, this.Password, this.VerifyCode);
                    if(response != null)
                    {
                        if (response.Value == true)
                        {    
                            isSuccess = true;                           
                        }
                        else
                        {
                            if (response.Error != null)
                            {
                                await DisplayApiExceptionToast(response.Error.Errors);
                            }
                            else
                            {
                                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_NETWORK);
                            }
                        }
                    }
                    else
                    {
                        await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_UNKNOWN);
                    }

                    if(isSuccess == true)
                    {
                        // The page is popped before the success message is shown.
                        await this._navigation.PopAsync();

                        await DisplayToast(ToastNotificationType.Success, ConstantValue.ALERT_INFO, ConstantValue.ALERT_INFO_PASSWORD_UPDATED);


                    }
                }
                
            }
            catch (WebException webExp)
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_NETWORK);
            }
            catch (HttpRequestException httpRequestExp)
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_NETWORK);
            }
            catch (Exception exp)
            {
                // Unexpected exceptions show the server error toast and are also logged, whereas
                // the retrieve methods only log them.
                await DisplayServerError();
                LogMessage.Log(exp.Message);
            }
        }

        /// <summary>
        /// Fields are checked in a fixed order, and the first failure shows one toast and returns
        /// false. For example, if both the code and the password are empty, only the verify-code
        /// message appears. An empty ConfirmPassword shows the same message as an empty Password.
        /// </summary>
        private async Task<bool> IsValid()
        {

            if (string.IsNullOrEmpty(VerifyCode))
            {
                await this.DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_VERIFY_CODE);

                return false;
            }
            else if (string.IsNullOrEmpty(Password))
            {
                await this.DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_PASSWORD);

                return false;
            }
            else if (string.IsNullOrEmpty(ConfirmPassword))
            {
                await this.DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_PASSWORD);
                
                return false;
            }
            else if (Password != ConfirmPassword)
            {
                await this.DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_INCORRECT_CONFIRM_PASSWORD);
                return false;
            }

            return true;
        }

        #endregion


    }
}
