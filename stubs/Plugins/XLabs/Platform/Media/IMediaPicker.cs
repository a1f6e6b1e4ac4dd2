// Stand-in for XLabs.Platform: the photo picker (implemented by the device stand-in).
using System.Threading.Tasks;

namespace XLabs.Platform.Services.Media
{
    public interface IMediaPicker
    {
        /// <summary>Lets the user pick a photo; cancelled when none is picked.</summary>
        Task<MediaFile> SelectPhotoAsync(CameraMediaStorageOptions options);
    }
}
