// Stand-in for XLabs.Platform: the location service (implemented by the device stand-in).
using System.Threading.Tasks;

namespace XLabs.Platform.Services.Geolocation
{
    public interface IGeolocator
    {
        /// <summary>The current position; fails when none is found within timeout milliseconds.</summary>
        Task<Position> GetPositionAsync(int timeout);
    }
}
