using BrireRel.Model;
using BrireRel.Network;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrireRel.Repository.Abstract
{
    public interface IMessageService
    {
        /// <summary>
        /// Status and type filters are passed as strings; an empty one means any.
        /// </summary>
        Task<ServiceResponse<IEnumerable<Message>>> GetMessages(string status, string type);

        Task<ServiceResponse<bool>> UpdateMessage(int id, string status);
    }
}
