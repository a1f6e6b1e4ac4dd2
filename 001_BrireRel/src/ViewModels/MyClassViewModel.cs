/*
 * Backs a page listing a teacher's classes. The constructor resolves IGroupService and starts with
 * an empty collection. LoadClasses must then be called to fetch the classes through the service,
 * replace TeacherClasses and derive RowCount. Failures are routed by kind: unauthorized responses
 * navigate to the login page, other API errors become a toast, and thrown exceptions show a
 * network or server error.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;
using Autofac;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.Network;
using BrireRel.Pages;
using BrireRel.Repository.Abstract;
using Xamarin.Forms;
using System.Net.Http;

namespace BrireRel.ViewModels
{
    public class MyClassViewModel : ViewModelBase
    {
        private readonly IGroupService _service;


        private const int ROW_SIZE = 4;

        private INavigation _navigation;

        private ObservableCollection<TeacherClass> _teacherClasses;
        public ObservableCollection<TeacherClass> TeacherClasses
        {
            get { return _teacherClasses; }
            set
            {
                // Returning early on an equal value avoids raising PropertyChanged when nothing
                // changed; the check compares references, so assigning a new collection always
                // notifies.
                if (_teacherClasses == value)
                    return;

                _teacherClasses = value;
                OnPropertyChanged("TeacherClasses");
            }
        }

        private int _rowCount;
        public int RowCount
        {
            get
            {
                return _rowCount;
            }
            set
            {
                if (_rowCount == value)
                    return;

                _rowCount = value;

                OnPropertyChanged("RowCount");
            }
        }

        public MyClassViewModel( INavigation navigation)
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                // Resolved once here and kept in a readonly field for the view model's lifetime.
                _service = AppContainer.Container.Resolve<IGroupService>();
            }

            _navigation = navigation;

            TeacherClasses = new ObservableCollection<TeacherClass>();
        }
      
        public async Task LoadClasses()
        {
            try
            {
                var response = await _service.GetTeacherClasses();

                if (response.Error == null)
                {
                    // A new collection is assigned instead of refilling the old one, so the setter
                    // raises a single TeacherClasses change for the whole list.
                    TeacherClasses = new ObservableCollection<TeacherClass>(response.Value);
                    // Counts one slot beyond the classes, four per row, rounded up: 7 classes give
                    // 8/4 = 2 rows, while 8 classes give 9/4 = 2.25, so 3 rows.
                    RowCount = (int)Math.Ceiling((TeacherClasses.Count +1) / (double)4);
                }
                else
                {
                    // A 401 sends the user to LoginPage instead of showing the error list.
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        await _navigation.PushAsync(new LoginPage());
                    }
                    else
                    {
                        await DisplayApiExceptionToast(response.Error.Errors);
                    }
                }
            }
            catch (WebException wex)
            {
                // Both transport failures show the same network error.
                await DisplayNetworkError();
            }
            catch (HttpRequestException hex)
            {
                await DisplayNetworkError();
            }
            catch (Exception ex)
            {
                // Any other exception shows a server error and logs only its message.
                await DisplayServerError();
                LogMessage.Log(ex.Message);
            }
        }
    }
}
