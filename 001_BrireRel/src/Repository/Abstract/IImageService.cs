/*
 * Uploads image bytes and returns the string the server gives back, or fetches an image's bytes by
 * URL.
 */
using BrireRel.Network;
using System.Threading.Tasks;

namespace BrireRel.Repository.Abstract
{
    public interface IImageService
    {
        Task<ServiceResponse<string>> UploadImage(byte[] data);
        Task<ServiceResponse<string>> UploadAnswerImage(byte[] data);
        Task<ServiceResponse<byte[]>> FetchImage(string url);
    }
}
