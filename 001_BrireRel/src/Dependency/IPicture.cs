/*
 * Platform picture storage by file name: save, load (awaitable or blocking) and delete, plus
 * resizing image bytes to a width and height, with optional rotation.
 */
using System.Threading.Tasks;

namespace BrireRel.Dependency
{
    public interface IPicture
    {
        Task<bool> SavePictureToDiskAsync(string filename, byte[] imageData);

        Task<byte[]> FetchPictureFromDiskAsync(string filename);

        byte[] FetchPictureFromDisk(string filename);
        Task DeletePictureFromDiskAsync(string filename);
        Task<byte[]> ResizeImage(byte[] data, float width, float height, bool rotate);
    }
}
