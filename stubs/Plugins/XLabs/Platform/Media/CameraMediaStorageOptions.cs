// Stand-in for XLabs.Platform: options of a photo pick.
namespace XLabs.Platform.Services.Media
{
    public enum CameraDevice
    {
        Rear,
        Front
    }

    public class CameraMediaStorageOptions
    {
        public CameraDevice DefaultCamera { get; set; }

        /// <summary>The longest side the photo may have, in pixels; null keeps its size.</summary>
        public int? MaxPixelDimension { get; set; }
    }
}
