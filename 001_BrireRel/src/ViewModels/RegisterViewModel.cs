/*
 * Drives a registration screen whose bound properties hold the email, password, phone number, role
 * and the verification code the user types, with commands to register, go back or request an SMS
 * code. A random code is generated locally at construction and again whenever a countdown ends.
 * The send command mails that code with the phone number through the register service, and
 * registration proceeds only when the typed code equals it. StartTimer disables code fetching for
 * sixty one-second ticks, writing the remaining seconds into Time. A successful register call
 * stores the email, returned user id and phone in Settings and pushes the photo upload page.
 */
using XLabs.Platform.Device;
using System;
using System.Threading.Tasks;
using System.Runtime;
using BrireRel.Repository.Abstract;
using BrireRel.Model;
using Xamarin.Forms;
using BrireRel.Helpers;
using BrireRel.Network;
using BrireRel.Pages;
using Autofac;
using System.Net.Http;
using System.Net;
using Toasts.Forms.Plugin.Abstractions;

namespace BrireRel.ViewModels
{
    public class RegisterViewModel : ViewModelBase
    {
        /// <summary>
        /// Navigation stack given to the constructor, used to push the photo upload page after
        /// registration and to pop on back.
        /// </summary>
        INavigation _navigation;
        /// <summary>
        /// Resolved in the constructor; supplies both the Register and SendSMS calls used below.
        /// </summary>
        IRegisterService _service;

        // Properties
        public static string PasswordPropertyName = "Password";
        private string password;
        public string Password
        {
            get { return password; }
            set
            {
                // Equal values (ordinal comparison) return early, so bindings get no redundant
                // change notification; every setter here follows this pattern.
                if (String.Equals(password, value, StringComparison.Ordinal)) return;
                password = value;
                OnPropertyChanged(PasswordPropertyName);
            }
        }

        public static string EmailPropertyName = "Email";
        private string email;
        public string Email
        {
            get { return email; }
            set
            {
                if (String.Equals(email, value, StringComparison.Ordinal)) return;
                email = value;
                OnPropertyChanged(EmailPropertyName);
            }
        }

        public static string TelephonePropertyName = "Telephone";
        private string telephone;
        public string Telephone
        {
            get { return telephone; }
            set
            {
                if (String.Equals(telephone, value, StringComparison.Ordinal)) return;
                telephone = value;
                OnPropertyChanged(TelephonePropertyName);
            }
        }

        public static string TypePropertyName = "Type";
        /// <summary>
        /// Starts as the configured app role and is sent in the User unchanged unless a binding
        /// sets it.
        /// </summary>
        private string type = ConstantValue.APP_ROLE;
        public string Type
        {
            get { return type; }
            set
            {
                if (String.Equals(type, value, StringComparison.Ordinal)) return;
                type = value;
                OnPropertyChanged(TypePropertyName);
            }
        }

        public static string VerifyCodePropertyName = "VerifyCode";
        private string verifyCode;
        public string VerifyCode
        {
            get { return verifyCode; }
            set
            {
                if (String.Equals(verifyCode, value, StringComparison.Ordinal)) return;
                verifyCode = value;
                OnPropertyChanged(VerifyCodePropertyName);
            }
        }

        public static string TimePropertyName = "Time";
        /// <summary>
        /// Remaining countdown seconds as text, set to empty when the countdown finishes.
        /// </summary>
        private string time;
        public string Time
        {
            get { return time; }
            set
            {
                if (String.Equals(time, value, StringComparison.Ordinal)) return;
                time = value;
                OnPropertyChanged(TimePropertyName);
            }
        }

        public static string EnableFetchCodePropertyName = "EnableFetchCode";
        /// <summary>
        /// Gates both the send command and StartTimer; false while a countdown runs.
        /// </summary>
        private bool enableFetchCode;
        public bool EnableFetchCode
        {
            get { return enableFetchCode; }
            set
            {
                if (enableFetchCode == value) return;
                enableFetchCode = value;
                OnPropertyChanged(EnableFetchCodePropertyName);
            }
        }

        /// <summary>
        /// Locally produced code that is sent by SendSMS and compared with VerifyCode; it is
        /// replaced only when a countdown reaches zero.
        /// </summary>
        private string generatedCode;
        public string GeneratedCode
        {
            get { return generatedCode; }
            set
            {
                if (String.Equals(generatedCode, value, StringComparison.Ordinal)) return;
                generatedCode = value;
                OnPropertyChanged("GeneratedCode");
            }
        }

        // Commands
        public static string RegisterCommandPropertyName = "RegisterCommand";
        private Command registerCommand;
        public Command RegisterCommand
        {
            get
            {
                // Created on first access, then the same Command instance is returned on every
                // later get.
                return registerCommand ??
                     (registerCommand = new Command(async () => await ExecuteRegisterCommand()));
            }
        }

        protected async Task ExecuteRegisterCommand()
        {
            // Validation has already shown a toast for the first failing field, so nothing more is
            // reported here.
            if (!await IsInputValid()) return;

            // An error reply or a failed request is shown by CallAsync.
            var response = await CallAsync(() => _service.Register(new User { AccountName = Email, Password = Password, ConfirmPassword = Password, PhoneNumber = Telephone, Type = Type, Code = VerifyCode }));
            if (response == null)
                return;
            // Settings are written only after a non-null response, so a failed attempt leaves
            // previously stored values in place.
            Settings.UserNameSettings = Email;
            Settings.UserIDSettings = response.Value.UserId;
            Settings.UserPhoneSettings = Telephone;

            // display message
            await DisplayToast(ToastNotificationType.Success, ConstantValue.ALERT_SUCCESS, ConstantValue.ALERT_SUCCESS_REGISTER);
            await _navigation.PushAsync(new PhotoUploadPage());
        }

        /// <summary>
        /// Checks run in a fixed order (email, phone, password, entered code, code match) and stop
        /// at the first failure with one toast; with email and password both empty, only the email
        /// toast appears.
        /// </summary>
        private async Task<bool> IsInputValid()
        {
            if (string.IsNullOrEmpty(Email))
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_USER_NAME);
                return false;
            }

            if (!await IsTelphoneValid())
            {
                return false;
            }

            if (string.IsNullOrEmpty(Password))
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_PASSWORD);
                return false;
            }

            if (string.IsNullOrEmpty(VerifyCode))
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_VERIFY_CODE);
                return false;
            }

            // Once a countdown expires, GeneratedCode changes, so a code delivered by an earlier
            // SMS no longer matches here.
            if (VerifyCode != GeneratedCode)
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_INCORRECT_VERIFY_CODE);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The phone must be non-empty, parse as a double and be exactly 11 characters; every
        /// failure shows the same cell-number toast, e.g. "12345678901" passes while a 10-digit
        /// entry fails the length check.
        /// </summary>
        private async Task<bool> IsTelphoneValid()
        {
            if (string.IsNullOrEmpty(Telephone))
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_CELL_NUMBER);
                return false;
            }

            try
            {
                // The parsed value is discarded; the call only rejects non-numeric text through
                // the exception it throws.
                double.Parse(Telephone);
            }
            catch (Exception exp)
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_CELL_NUMBER);
                return false;
            }

            if (Telephone.Length != 11)
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_CELL_NUMBER);
                return false;
            }

            return true;
        }

        // Commands
        public static string BackCommandPropertyName = "BackCommand";
        private Command backCommand;
        public Command BackCommand
        {
            get
            {
                return backCommand ??
                     (backCommand = new Command(async () => await ExecuteBackCommand()));
            }
        }

        protected async Task ExecuteBackCommand()
        {
            await _navigation.PopAsync();
        }

        public static string sendVerifyCodeCommandPropertyName = "SendVerifyCodeCommand";
        private Command sendVerifyCodeCommand;
        public Command SendVerifyCodeCommand
        {
            get
            {
                return sendVerifyCodeCommand ??
                     (sendVerifyCodeCommand = new Command(async () => await ExecuteSendVerifyCommand()));
            }
        }

        public async Task ExecuteSendVerifyCommand()
        {
            try
            {
                if (!await IsTelphoneValid())
                {
                    return;
                }

                // While a countdown runs this is false and the tap does nothing, without any
                // toast.
                if (EnableFetchCode)
                {
                    // The countdown starts before the request, so fetching stays disabled for
                    // sixty seconds even if the SMS call fails or throws.
                    StartTimer();

                    // Sends the current locally generated code; the reply is inspected only for an
                    // error.
                    var response = await _service.SendSMS(Telephone, GeneratedCode);
                    if (response.Error != null)
                    {
                        await DisplayApiExceptionToast(response.Error.Errors);
                    }
                }
            }
            catch (WebException exp)
            {
                // Network-level exceptions are caught before the general handler so they get the
                // network message instead of the server one.
                await DisplayNetworkError();
            }
            catch (HttpRequestException exp)
            {
                await DisplayNetworkError();
            }
            catch (Exception exp)
            {
                // Any other exception is treated as a server error and its message is logged.
                await DisplayServerError();
                LogMessage.Log(exp.Message);
            }


        }

        public void StartTimer()
        {
            try
            {
                // Prevents a second countdown from starting while one is already running.
                if (!this.EnableFetchCode) return;
                EnableFetchCode = false;
                // Captured by the timer lambda: the first tick after one second shows "59", and
                // the sixtieth tick brings it to 0.
                int count = 60;
                Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                    // Re-asserted on each tick so fetching stays disabled until the countdown
                    // ends, even if a binding sets it true meanwhile.
                    EnableFetchCode = false;
                    count--;
                    Time = count + string.Empty;
                    if (count == 0)
                    {
                        Time = string.Empty;
                        // A fresh code on each expiry means the next send delivers a different
                        // code than the previous one.
                        GeneratedCode = Utility.GenerateRandomNumber(ConstantValue.VERIFY_CODE_LENGTH);
                        EnableFetchCode = true;
                        // Returning false stops Device.StartTimer; returning true below keeps it
                        // ticking every second.
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                });
            }
            catch (Exception exp) {
                LogMessage.Log(exp.Message);
            }
            
        }

        public RegisterViewModel(INavigation navigation)
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                // Obtains the register service from the app-wide Autofac container.
                _service = AppContainer.Container.Resolve<IRegisterService>();
            }
            // A code exists before the first send, and EnableFetchCode is set true so the first
            // tap of the send command works.
            GeneratedCode = Utility.GenerateRandomNumber(ConstantValue.VERIFY_CODE_LENGTH);
            _navigation = navigation;
            EnableFetchCode = true;
        }
    }
}
