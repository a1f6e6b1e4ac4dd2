/*
 * Asks the server for the address at a latitude and longitude, both passed as strings.
 */
using BrireRel.Model;
using BrireRel.Network;
using System.Threading.Tasks;

namespace BrireRel.Repository.Abstract
{
    public interface ILocationService
    {
        Task<ServiceResponse<GPSReturnAddress>> GetLocation(string lat, string lon);
    }
}
