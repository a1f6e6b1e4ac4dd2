/*
 * Sends one Log entry to the server.
 */
using System.Threading.Tasks;
using BrireRel.Model;
using BrireRel.Network;

namespace BrireRel.Repository.Abstract
{
    public interface ILogService
    {
        Task<ServiceResponse<bool>> PostLog(Log log);
    }
}
