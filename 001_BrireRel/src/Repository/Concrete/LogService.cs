using System.Threading.Tasks;
using BrireRel.Model;
using BrireRel.Network;
using BrireRel.Repository.Abstract;

namespace BrireRel.Repository.Concrete
{
    /// <summary>
    /// Path (under WEB_SERVICE_ADDRESS, session cookie sent): POST /Log/Add, body Log -> bool
    /// </summary>
    public class LogService : ILogService
    {
        private const string SERVICE_ADD_LOG = "/Log/Add";

        public Task<ServiceResponse<bool>> PostLog(Log log)
        {
            return HttpClientExtensions.PostWithToken<bool>(SERVICE_ADD_LOG, log);
        }
    }
}
