using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using BrireRel.Model;
using Autofac;
using BrireRel.Repository.Abstract;
using Toasts.Forms.Plugin.Abstractions;
using BrireRel.Helpers;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// Drives the change-cellphone page: the server sends a code to the new number (gated by a 60
    /// second countdown), then the number is verified with that code and stored.
    /// </summary>
    public class ChangeCellphoneViewModel : ViewModelBase
    {
        IRegisterService _service;
        private INavigation _navigation;
        public const string ConfirmCommandPropertyName = "ConfirmCommand";

        public ChangeCellphoneViewModel(INavigation navigation)
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
                this._service = AppContainer.Container.Resolve<IRegisterService>();

            this._navigation = navigation;
            RetrieveButtonEnabled = true;
        }

        #region Properties

        private string _CellNumber;
        public static string CellNumberPropertyName = "CellNumber";
        public string CellNumber
        {
            get { return this._CellNumber; }
            set
            {
                if (string.Equals(this._CellNumber, value, StringComparison.Ordinal))
                    return;
                this._CellNumber = value;
                OnPropertyChanged(CellNumberPropertyName);
            }
        }

        private string _VerifyCode;
        public static string VerifyCodePropertyName = "VerifyCode";
        public string VerifyCode
        {
            get { return this._VerifyCode; }
            set
            {
                if (string.Equals(this._VerifyCode, value, StringComparison.Ordinal))
                    return;
                this._VerifyCode = value;
                OnPropertyChanged(VerifyCodePropertyName);
            }
        }

        private bool _RetrieveButtonEnabled;
        public static string RetrieveButtonEnabledPropertyName = "RetrieveButtonEnabled";
        public bool RetrieveButtonEnabled
        {
            get { return this._RetrieveButtonEnabled; }
            set
            {
                if (this._RetrieveButtonEnabled == value)
                    return;
                this._RetrieveButtonEnabled = value;
                OnPropertyChanged(RetrieveButtonEnabledPropertyName);
            }
        }

        private string _Time;
        public static string TimePropertyName = "Time";
        /// <summary>
        /// The remaining seconds as text while the countdown runs, else empty.
        /// </summary>
        public string Time
        {
            get { return this._Time; }
            set
            {
                if (string.Equals(this._Time, value, StringComparison.Ordinal))
                    return;
                this._Time = value;
                OnPropertyChanged(TimePropertyName);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Asks the server to send a code to the new number; does nothing while the countdown runs.
        /// </summary>
        public async Task ExecuteRetrieveCode()
        {
            try
            {
                if (!this.RetrieveButtonEnabled || !await IsCellNumberValid())
                    return;

                StartTimer();

                var response = await _service.GetChangeCellCode(CellNumber);
                if (response.Error != null)
                {
                    await DisplayApiExceptionToast(response.Error.Errors);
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
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }
        }

        public void StartTimer()
        {
            if (this.RetrieveButtonEnabled == false)
                return;

            int count = 60;
            this.RetrieveButtonEnabled = false;
            Device.StartTimer(TimeSpan.FromSeconds(1.0), () =>
            {
                count--;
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

        private Command confirmCommand;
        public Command ConfirmCommand
        {
            get
            {
                return confirmCommand ??
                       (confirmCommand = new Command(async () => await ExecuteConfirmCommand()));
            }
        }

        protected async Task ExecuteConfirmCommand()
        {
            try
            {
                if (!await IsValid())
                    return;

                var response = await _service.PostPhoneNumber(new VerifyPhoneNumber { PhoneNumber = CellNumber, Code = VerifyCode });
                if (response.Error == null && response.Value)
                {
                    Settings.UserPhoneSettings = CellNumber;
                    await this._navigation.PopAsync();
                    await DisplayToast(ToastNotificationType.Success, ConstantValue.ALERT_INFO, ConstantValue.ALERT_INFO_CELLPHONE_CHANGED);
                }
                else if (response.Error != null)
                {
                    await DisplayApiExceptionToast(response.Error.Errors);
                }
                else
                {
                    await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_INCORRECT_VERIFY_CODE);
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
            catch (Exception exp)
            {
                LogMessage.Log(exp.Message);
            }
        }

        /// <summary>
        /// An 11-digit number, as on the register page.
        /// </summary>
        private async Task<bool> IsCellNumberValid()
        {
            long number;
            if (string.IsNullOrEmpty(CellNumber) || CellNumber.Length != 11 || !long.TryParse(CellNumber, out number))
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_CELL_NUMBER);
                return false;
            }
            return true;
        }

        private async Task<bool> IsValid()
        {
            if (!await IsCellNumberValid())
                return false;

            if (string.IsNullOrEmpty(VerifyCode))
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_VERIFY_CODE);
                return false;
            }

            return true;
        }

        #endregion
    }
}
