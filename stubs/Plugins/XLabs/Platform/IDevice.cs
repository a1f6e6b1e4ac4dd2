// Stand-in for XLabs.Platform: the phone (implemented by the device stand-in).
using XLabs.Platform.Services.Media;

namespace XLabs.Platform.Device
{
    public interface IDevice
    {
        /// <summary>The device's unique id.</summary>
        string Id { get; }

        IMediaPicker MediaPicker { get; }
    }
}
