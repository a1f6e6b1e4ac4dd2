/*
 * Moves the account to a new cellphone number: a code is requested for that number, then the
 * number and the code are posted together and, once the server accepts them, stored in Settings.
 * It reuses the base page's service, navigation, countdown, verify-code field and toast helpers,
 * and overrides only the two command bodies. Both commands check the input locally first and show
 * a toast instead of calling the server when a check fails.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using BrireRel.Model;
using Toasts.Forms.Plugin.Abstractions;
using BrireRel.Helpers;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// Drives the change-cellphone page as the reset-password page is driven: the server sends a
    /// code to the new number (gated by the same countdown), then the number is verified with that
    /// code and stored.
    /// </summary>
    public class ChangeCellphoneViewModel : ResetPasswordViewModel
    {
        public ChangeCellphoneViewModel(INavigation navigation) : base(navigation)
        {
        }

        #region Properties

        private string _CellNumber;
        public static string CellNumberPropertyName = "CellNumber";
        public string CellNumber
        {
            get { return this._CellNumber; }
            set
            {
                // Ordinal comparison skips the change notification when the same text is set
                // again.
                if (string.Equals(this._CellNumber, value, StringComparison.Ordinal))
                    return;
                this._CellNumber = value;
                OnPropertyChanged(CellNumberPropertyName);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Asks the server to send a code to the new number; does nothing while the countdown runs.
        /// </summary>
        public override async Task ExecuteRetrieveCode()
        {
            try
            {
                // The countdown check comes first, so a tap while it runs neither validates the
                // number nor shows a toast.
                if (!this.RetrieveButtonEnabled || !await IsCellNumberValid())
                    return;

                // The countdown starts before the request is sent and is not stopped here if the
                // request fails or throws.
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
                // Any other exception is only logged; the user sees no message.
                LogMessage.Log(ex.Message);
            }
        }

        protected override async Task ExecuteConfirmCommand()
        {
            try
            {
                if (!await IsValid())
                    return;

                var response = await _service.PostPhoneNumber(new VerifyPhoneNumber { PhoneNumber = CellNumber, Code = VerifyCode });
                // Three outcomes: no error and true means the number is accepted; an error shows
                // the server's messages; no error but false means the code was wrong.
                if (response.Error == null && response.Value)
                {
                    // The new number is saved locally before the page is left, so it is kept even
                    // if the pop or the toast that follows fails.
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
            // The number must be exactly 11 characters that parse as a long: 12345678901 passes,
            // while 1234567890 (10 digits) or an empty field shows the enter-number toast.
            if (string.IsNullOrEmpty(CellNumber) || CellNumber.Length != 11 || !long.TryParse(CellNumber, out number))
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_CELL_NUMBER);
                return false;
            }
            return true;
        }

        private async Task<bool> IsValid()
        {
            // The number is checked first, so each attempt shows at most one error toast; the code
            // is checked only for being non-empty.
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
