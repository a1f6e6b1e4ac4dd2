/*
 * Backs a login screen by holding the entered user name and password, checking them, and calling a
 * register service through a bound command. After a successful login it saves the user name, loads
 * the school's subject and knowledge-group lists into settings through a filter service, and pops
 * the navigation stack to its root. Forgot-password and register actions clear the stored settings
 * before pushing their pages. Both services come from the application container when the view
 * model is built.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Autofac;
using Toasts.Forms.Plugin.Abstractions;

using BrireRel.Pages;
using BrireRel.Repository;
using BrireRel.Helpers;
using BrireRel.Repository.Abstract;
using BrireRel.Model;
using BrireRel.Network;


namespace BrireRel.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        private readonly IRegisterService _service;
        private readonly IFilterService _service_filter;
        private readonly INavigation _navigation;

        public LoginViewModel(INavigation navigation)
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                _service = AppContainer.Container.Resolve<IRegisterService>();
                _service_filter = AppContainer.Container.Resolve<IFilterService>();
            }

            _navigation = navigation;

            // Prefills the field with the last saved user name, which a successful login stores.
            LoginName = BrireRel.Helpers.Settings.UserNameSettings;
        }

        public const string LoginnamePropertyName = "LoginName";
        private string _loginName = default(string);
        public string LoginName
        {
            get
            {
                return _loginName;
            }

            set
            {
                // The comparison ignores case, so typing "alice" over "Alice" keeps "Alice" and
                // raises no change notification.
                if (string.Equals(_loginName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _loginName = value;
                OnPropertyChanged(LoginnamePropertyName);
            }
        }

        public const string PasswordPropertyName = "Password";
        private string _password = default(string);
        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                // Unlike the user name, the comparison is case-sensitive, so a change only in case
                // is stored and notified.
                if (string.Equals(_password, value, StringComparison.Ordinal))
                {
                    return;
                }

                _password = value;
                OnPropertyChanged(PasswordPropertyName);
            }
        }

        /// <summary>
        /// Each list is rebuilt as one string: the enum member's name, then every item's text, each
        /// joined by the separator, e.g. name + sep + "A" + sep + "B". A list is only overwritten
        /// when its call reports no error. An exception is logged and swallowed, so the knowledge
        /// groups are skipped if the subjects call throws, and the caller's login still goes on.
        /// </summary>
        public async Task LoadMetaData()
        {
            try
            {
                var subjects = await _service_filter.Subjects(Settings.UserSchoolIdSettings, EnumSchoolMetaType.科目.ToString());
                if (subjects.Error == null)
                {
                    Settings.SubjectListSettings = EnumSchoolMetaType.科目.ToString();
                    foreach (var f in subjects.Value)
                    {
                        Settings.SubjectListSettings = Settings.SubjectListSettings + ConstantValue.STRING_SEPARATER.ToString() + f.Text;
                    }
                }


                var knowledgeGroups = await _service_filter.KnowledgeGroups(Settings.UserSchoolIdSettings, EnumSchoolMetaType.知识点.ToString());
                if (knowledgeGroups.Error == null)
                {
                    Settings.KnowledgeListSettings = EnumSchoolMetaType.知识点.ToString();
                    foreach (var k in knowledgeGroups.Value)
                    {
                        Settings.KnowledgeListSettings = Settings.KnowledgeListSettings + ConstantValue.STRING_SEPARATER.ToString() + k.Text;
                    }
                }
            }
            catch (Exception e)
            {
                var log = e.Message;
                LogMessage.Log(log);
            }
        }


        public Command LoginCommand
        {
            get
            {
                // Built on first read and cached in the field at the end of the class, so bindings
                // always get the same instance.
                return loginCommand ?? (loginCommand = new Command(async () => await ExecuteLoginCommand()));
            }
        }

        protected async Task ExecuteLoginCommand()
        {
            // Validation runs before the loading flag is set, so a failed check never shows the
            // busy state.
            if (!await IsValid()) return;

            try
            {
                IsLoading = true;
                // Clearing runs before the login, which stores the user's school id that the lists
                // are loaded for.
                Settings.ClearSettings();

                var response = await _service.Login(new User { AccountName = LoginName, Password = Password });
                // On an API error the method returns inside the try, so the finally block still
                // clears the loading flag and no user name is saved.
                if (response.Error != null)
                {
                    await DisplayApiExceptionToast(response.Error.Errors);
                    return;
                }

                // The user name is stored only after a successful login, because the settings were
                // cleared above.
                Settings.UserNameSettings = LoginName;
                await LoadMetaData();
                await _navigation.PopToRootAsync();
            }
            catch (WebException)
            {
                await DisplayNetworkError();
            }
            catch (HttpRequestException)
            {
                await DisplayNetworkError();
            }
            catch (Exception e)
            {
                var log = e.Message;
                LogMessage.Log(log);
            }
            finally
            {
                // Runs on every path, including early returns and caught exceptions, so the busy
                // state never stays on.
                IsLoading = false;
            }
        }

        private async Task<bool> IsValid()
        {
            if (string.IsNullOrEmpty(LoginName))
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_USER_NAME);
                return false;
            }

            if (string.IsNullOrEmpty(Password))
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_PASSWORD);
                return false;
            }

            return true;
        }

        public async Task ForgotPasswordClick()
        {
            // Needs a user name, since it is carried over to the next page in settings.
            if (string.IsNullOrEmpty(LoginName))
            {
                await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, ConstantValue.ALERT_ERROR_ENTER_USER_NAME);
                return;
            }

            // The name is written back right after clearing, so it is the only value this step
            // keeps.
            Settings.ClearSettings();

            Settings.UserNameSettings = LoginName;

            await _navigation.PushAsync(new ForgotPasswordPage());
        }

        public async Task RegisterClick()
        {
            // Clears everything, including the saved user name, with no input check.
            Settings.ClearSettings();

            await _navigation.PushAsync(new RegisterPage());
        }

        public const string LoginCommandPropertyName = "LoginCommand";
        private Command loginCommand = default(Command);
    }
}
