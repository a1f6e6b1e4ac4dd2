using System.Threading.Tasks;
using BrireRel.Model;
using BrireRel.Network;
using BrireRel.Repository.Abstract;

namespace BrireRel.Repository.Concrete
{
    /// <summary>
    /// Path (under WEB_SERVICE_ADDRESS, session cookie sent):
    /// GET /Location/GetLocation?lat=&amp;lon= -> GPSReturnAddress (the district containing the point)
    /// </summary>
    public class LocationService : ILocationService
    {
        private const string SERVICE_GET_LOCATION = "/Location/GetLocation";

        public Task<ServiceResponse<GPSReturnAddress>> GetLocation(string lat, string lon)
        {
            return HttpClientExtensions.GetWithToken<GPSReturnAddress>(SERVICE_GET_LOCATION + "?lat=" + RegisterService.EscapeQueryValue(lat) + "&lon=" + RegisterService.EscapeQueryValue(lon));
        }
    }
}
