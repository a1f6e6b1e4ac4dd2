using System.Collections.Generic;

namespace BrireRel.Network
{
    /// <summary>
    /// The server's error reply, a JSON object with Message; Errors lists the texts to show.
    /// </summary>
    public class ApiException
    {
        public string Message { get; set; }

        public IEnumerable<string> Errors
        {
            get { return string.IsNullOrEmpty(Message) ? new string[0] : new[] { Message }; }
        }
    }
}
