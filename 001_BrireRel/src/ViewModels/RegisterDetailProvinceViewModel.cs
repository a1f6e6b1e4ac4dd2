using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using Xamarin.Forms;
using XLabs.Platform.Services.Geolocation;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.Repository.Abstract;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// The provinces to choose from, and the area the device's GPS position lies in, which the
    /// confirm button takes as the user's area.
    /// </summary>
    public class RegisterDetailProvinceViewModel : FilterListViewModel<Province>
    {
        private ILocationService _service_location;
        private IGeolocator _gLocator;
        private INavigation _navigation;
        private GPSReturnAddress _address;

        /// <summary>
        /// The misspelling is the page's: it binds the provinces through this constant.
        /// </summary>
        public static string PorvincesPropertyName = ItemsPropertyName;
        public static string LocationPropertyName = "Location";

        public RegisterDetailProvinceViewModel(INavigation navigation)
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _service_location = AppContainer.Container.Resolve<ILocationService>();
                _gLocator = AppContainer.Container.Resolve<IGeolocator>();
            }
            _navigation = navigation;
        }

        private string _location;
        /// <summary>
        /// The GPS area as text, e.g. "广东省 深圳市 南山区"; empty until a location is found.
        /// </summary>
        public string Location
        {
            get { return _location; }
            set
            {
                if (string.Equals(_location, value, StringComparison.Ordinal))
                    return;
                _location = value;
                OnPropertyChanged(LocationPropertyName);
            }
        }

        public Task LoadData()
        {
            return Load(() => _service.Provinces());
        }

        /// <summary>
        /// Reads the device position (kept in Settings; the last stored one when the device gives
        /// none) and asks the server which area it lies in.
        /// </summary>
        public async Task LoadGPS()
        {
            try
            {
                var position = await _gLocator.GetPositionAsync(20000);
                if (position != null)
                {
                    Settings.UserLocationLonSettings = position.Longitude;
                    Settings.UserLocationLanSettings = position.Latitude;
                }
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }

            try
            {
                var response = await _service_location.GetLocation(Settings.UserLocationLanSettings.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    Settings.UserLocationLonSettings.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (response.Error == null && response.Value != null)
                {
                    _address = response.Value;
                    Location = string.Join(" ", _address.Province, _address.City, _address.District);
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

        /// <summary>
        /// Takes the GPS area: sends it as { province, city, district } and returns to the
        /// profile page. Without a location found it does nothing.
        /// </summary>
        public async Task ExecuteGpsCommand()
        {
            if (_address == null)
                return;

            MessagingCenter.Send<RegisterDetailProvinceViewModel, string[]>(this, ConstantValue.MSG_GPS_RETURN_LOCATION,
                new[] { _address.Province, _address.City, _address.District });
            await _navigation.PopAsync();
        }
    }
}
