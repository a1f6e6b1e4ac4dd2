using System.Net;

namespace BrireRel.Network
{
    /// <summary>
    /// Lets the ...WithToken helpers fill any ServiceResponse&lt;T&gt; the services ask for.
    /// </summary>
    public interface IServiceResponse
    {
        HttpStatusCode StatusCode { get; set; }
        string Content { get; set; }
        ApiException Error { get; set; }
        void SetValueFromJson(string json);
    }
}
