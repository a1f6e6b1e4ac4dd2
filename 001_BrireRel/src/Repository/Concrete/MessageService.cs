/*
 * Reads the user's messages filtered by status and type, and changes one message's status. Both go
 * out as GET requests through HttpClientExtensions.GetWithToken, and their tasks are returned
 * unawaited.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrireRel.Model;
using BrireRel.Network;
using BrireRel.Repository.Abstract;

namespace BrireRel.Repository.Concrete
{
    /// <summary>
    /// Paths (under WEB_SERVICE_ADDRESS, session cookie sent):
    /// GET /Message/GetMessages?status=&amp;type= -> Message[] (an empty status or type means any)
    /// GET /Message/UpdateMessage?id=&amp;status= -> bool
    /// </summary>
    public class MessageService : IMessageService
    {
        private const string SERVICE_GET_MESSAGES = "/Message/GetMessages";
        private const string SERVICE_UPDATE_MESSAGE = "/Message/UpdateMessage";

        public Task<ServiceResponse<IEnumerable<Message>>> GetMessages(string status, string type)
        {
            return HttpClientExtensions.GetWithToken<IEnumerable<Message>>(SERVICE_GET_MESSAGES + "?status=" + RegisterService.EscapeQueryValue(status) + "&type=" + RegisterService.EscapeQueryValue(type));
        }

        public Task<ServiceResponse<bool>> UpdateMessage(int id, string status)
        {
            // The int id is appended as-is with no escaping, since its decimal text needs none;
            // only the status string is escaped.
            return HttpClientExtensions.GetWithToken<bool>(SERVICE_UPDATE_MESSAGE + "?id=" + id + "&status=" + RegisterService.EscapeQueryValue(status));
        }
    }
}
