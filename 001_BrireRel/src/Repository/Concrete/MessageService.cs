using System.Collections.Generic;
using System.Net.Http;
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

        public async Task<ServiceResponse<IEnumerable<Message>>> GetMessages(string status, string type)
        {
            using (var httpClient = new HttpClient())
            {
                return await httpClient.GetHttpContentWithToken<ServiceResponse<IEnumerable<Message>>>(SERVICE_GET_MESSAGES + "?status=" + RegisterService.EscapeQueryValue(status) + "&type=" + RegisterService.EscapeQueryValue(type));
            }
        }

        public async Task<ServiceResponse<bool>> UpdateMessage(int id, string status)
        {
            using (var httpClient = new HttpClient())
            {
                return await httpClient.GetHttpContentWithToken<ServiceResponse<bool>>(SERVICE_UPDATE_MESSAGE + "?id=" + id + "&status=" + RegisterService.EscapeQueryValue(status));
            }
        }
    }
}
