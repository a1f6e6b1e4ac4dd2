using Autofac;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.Network;
using BrireRel.Repository.Abstract;
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Platform.Services.Geolocation;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// Home-screen state. Each setter returns early when the value is unchanged, so PropertyChanged
    /// fires only on a real change.
    /// </summary>
    public class HomeViewModel : ViewModelBase
    {
        private readonly IExamService _service;
        private readonly IMessageService _service_message;
        private readonly IRegisterService _service_register;
        private readonly IGeolocator _gLocator;

        string studentName;
        public string StudentName
        {
            get
            {
                return this.studentName;
            }

            set
            {
                // Ordinal comparison, so a change in case alone still raises the event.
                if (string.Equals(this.studentName, value, StringComparison.Ordinal))
                    return;

                this.studentName = value;
                // LoginNamePropertyName holds "StudentName", which matches this property's name,
                // so bindings to StudentName update.
                this.OnPropertyChanged(LoginNamePropertyName);
            }
        }

        string className;
        public string ClassName
        {
            get
            {
                return this.className;
            }

            set
            {
                if (string.Equals(this.className, value, StringComparison.Ordinal))
                    return;

                this.className = value;
                this.OnPropertyChanged(ClassNamePropertyName);
            }
        }

        string schoolName;
        public string SchoolName
        {
            get
            {
                return this.schoolName;
            }

            set
            {
                if (string.Equals(this.schoolName, value, StringComparison.Ordinal))
                    return;

                this.schoolName = value;
                this.OnPropertyChanged(SchoolNamePropertyName);
            }
        }

        ImageSource avatar;
        public ImageSource Avatar
        {
            get
            {
                return this.avatar;
            }

            set
            {
                // Reference comparison, so a different ImageSource of the same picture still
                // raises the event.
                if (this.avatar == (ImageSource)value)
                    return;

                this.avatar = value;
                this.OnPropertyChanged(AvatarPropertyName);
            }
        }

        string participatedExamsNumber;
        public string ParticipatedExamsNumber
        {
            get
            {
                return this.participatedExamsNumber;
            }

            set
            {
                if (string.Equals(this.participatedExamsNumber, value, StringComparison.Ordinal))
                    return;

                this.participatedExamsNumber = value;
                this.OnPropertyChanged(ParticipatedExamsNumberPropertyName);
            }
        }

        string pendingExamsNumber;
        public string PendingExamsNumber
        {
            get
            {
                return this.pendingExamsNumber;
            }

            set
            {
                if (string.Equals(this.pendingExamsNumber, value, StringComparison.Ordinal))
                    return;

                this.pendingExamsNumber = value;
                this.OnPropertyChanged(PendingExamsNumberPropertyName);
            }
        }

        string participatedHwsNumber;
        public string ParticipatedHwsNumber
        {
            get
            {
                return this.participatedHwsNumber;
            }

            set
            {
                if (string.Equals(this.participatedHwsNumber, value, StringComparison.Ordinal))
                    return;

                this.participatedHwsNumber = value;
                this.OnPropertyChanged(ParticipatedHwsNumberPropertyName);
            }
        }

        string pendingHwsNumber;
        public string PendingHwsNumber
        {
            get
            {
                return this.pendingHwsNumber;
            }

            set
            {
                if (string.Equals(this.pendingHwsNumber, value, StringComparison.Ordinal))
                    return;

                this.pendingHwsNumber = value;
                this.OnPropertyChanged(PendingHwsNumberPropertyName);
            }
        }

        ObservableCollection<Message> messages;
        public ObservableCollection<Message> Messages
        {
            get
            {
                return this.messages;
            }

            set
            {
                // Only replacing the collection raises Messages. Adding or removing items is
                // reported by the ObservableCollection itself.
                if (this.messages == (ObservableCollection<Message>)value)
                    return;

                this.messages = value;
                this.OnPropertyChanged(MessagesPropertyName);
            }
        }

        bool listviewFocus;
        public bool ListviewFocus
        {
            get
            {
                return this.listviewFocus;
            }

            set
            {
                if (listviewFocus == value)
                    return;

                this.listviewFocus = value;
                this.OnPropertyChanged(ListviewFocusPropertyName);
            }
        }

        public bool ApprovedUser
        {
            get
            {
                // Compares the stored status with the lowercased enum name "Approved", so any
                // casing of the stored value counts.
                return Settings.UserStatusSettings.ToLower() == EnumUserStatus.Approved.ToString().ToLower();
            }
        }

        public HomeViewModel(INavigation navigation)
        {
            // The services are resolved once here and held for the life of the view model.
            using (AppContainer.Container.BeginLifetimeScope())
            {
                this._service = AppContainer.Container.Resolve<IExamService>();
                this._service_message = AppContainer.Container.Resolve<IMessageService>();
                this._service_register = AppContainer.Container.Resolve<IRegisterService>();
                this._gLocator = AppContainer.Container.Resolve<IGeolocator>();
            }
        }

        /// <summary>
        /// These strings must match the property names, because bindings listen for those names.
        /// </summary>
        public static string LoginNamePropertyName = "StudentName";
        public static string ClassNamePropertyName = "ClassName";
        public static string SchoolNamePropertyName = "SchoolName";
        public static string AvatarPropertyName = "Avatar";
        public static string ParticipatedExamsNumberPropertyName = "ParticipatedExamsNumber";
        public static string PendingExamsNumberPropertyName = "PendingExamsNumber";
        public static string ParticipatedHwsNumberPropertyName = "ParticipatedHwsNumber";
        public static string PendingHwsNumberPropertyName = "PendingHwsNumber";
        public static string MessagesPropertyName = "Messages";
        public static string ListviewFocusPropertyName = "ListviewFocus";

        /// <summary>
        /// Yields false on an error response or an exception. The exception is only logged, never
        /// rethrown.
        /// </summary>
        public async Task<bool> ValidCookie()
        {
            bool result = false;

            try
            {
                var response = await _service_register.ValidCookie();

                // Value is read only when Error is null.
                if (response.Error == null)
                    result = response.Value;
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }

            return result;
        }

        public async Task RefreshStatus()
        {
            try
            {
                // A stored id of 0 means no user is known, so the server is not asked.
                if (Settings.UserIDSettings != 0)
                {
                    // check user status
                    var response = await this._service_register.GetUser(Settings.UserIDSettings.ToString());
                    // On no error, the setting is rewritten only when the status differs ignoring
                    // case. It then takes the server's exact casing.
                    if (response.Error == null && response.Value.Status.ToLower() != Settings.UserStatusSettings.ToLower())
                        Settings.UserStatusSettings = response.Value.Status;
                }
            }
            catch (WebException web_ex)
            {
                // Network failures show an error. Every other exception is only logged.
                await DisplayNetworkError();
            }
            catch (HttpRequestException http_ex)
            {
                await DisplayNetworkError();
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }
        }

        /// <summary>
        /// refresh messages
        /// </summary>
        /// <returns></returns>
        public async Task RefreshMessages()
        {
            try
            {
                // message
                var response_message = await this._service_message.GetMessages(EnumMessageStatus.UnRead.ToString(), EnumMessageType.Exam.ToString());
                // Only unread messages of the exam type are fetched.
                if (response_message.Error == null)
                {
                    // Builds a new collection, so bindings see one Messages change instead of one
                    // per item.
                    this.Messages = new ObservableCollection<Message>(response_message.Value);
                }
                else
                {
                    // On a server error the previous list stays in place.
                    await DisplayApiExceptionToast(response_message.Error.Errors);
                }
            }
            catch (WebException web_ex)
            {
                await DisplayNetworkError();
            }
            catch (HttpRequestException http_ex)
            {
                await DisplayNetworkError();
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }
        }

        public async Task FetchGpsLocation()
        {
            try
            {
                // The timeout is 20000 ms, that is 20 seconds.
                var position = await _gLocator.GetPositionAsync(20000);
                // When no position is returned, the previously stored coordinates are kept.
                if (position != null)
                {
                    // Longitude and latitude go to separate settings and are written in this
                    // order.
                    Settings.UserLocationLonSettings = position.Longitude;
                    Settings.UserLocationLanSettings = position.Latitude;
                }
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }
        }

        public async Task LoadExamCount()
        {
            try
            {
                var response = await _service.GetExamCount();
                if (response.Error == null)
                {
                    ParticipatedExamsNumber = response.Value.FinishExamCount.ToString();
                    PendingExamsNumber = response.Value.PendingExamCount.ToString();
                    ParticipatedHwsNumber = response.Value.FinishHwCount.ToString();
                    PendingHwsNumber = response.Value.PendingHwCount.ToString();
                }
                else
                {
                    await DisplayApiExceptionToast(response.Error.Errors);
                }
            }
            catch (WebException web_ex)
            {
                await DisplayNetworkError();
            }
            catch (HttpRequestException http_ex)
            {
                await DisplayNetworkError();
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }
        }

        public async Task UpdateMessageStatus()
        {
            try
            {
                // Returns at once when there is nothing to mark as read.
                if (this.Messages.Count == 0)
                    return;

                // Messages are marked read one at a time, in list order. A failed response for one
                // message does not stop the rest. A thrown exception ends the loop, so later
                // messages keep their unread status.
                foreach (Message m in this.Messages)
                {
                    // update message status
                    var response_message = await this._service_message.UpdateMessage(m.Id, EnumMessageStatus.Read.ToString());
                    if (response_message.Error != null
                        || response_message.Value == false)
                    {
                        continue;
                    }
                }
            }
            catch (WebException web_ex)
            {
                await DisplayNetworkError();
            }
            catch (HttpRequestException http_ex)
            {
                await DisplayNetworkError();
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }
        }
    }
}
