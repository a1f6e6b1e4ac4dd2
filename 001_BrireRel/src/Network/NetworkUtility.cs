using System.Net.Http;
using BrireRel.Helpers;
using Newtonsoft.Json;

namespace BrireRel.Network
{
    public static class NetworkUtility
    {
        /// <summary>
        /// Reads the error reply's Message; a reply without one gives the server-error text and the
        /// status code.
        /// </summary>
        public static ApiException CreateApiException(HttpResponseMessage response)
        {
            var body = response.Content == null ? string.Empty : response.Content.ReadAsStringAsync().Result;
            ApiException error = null;
            try
            {
                error = JsonConvert.DeserializeObject<ApiException>(body);
            }
            catch (JsonException)
            {
            }
            if (error == null || string.IsNullOrEmpty(error.Message))
            {
                error = new ApiException { Message = ConstantValue.ALERT_ERROR_SERVER + " " + (int)response.StatusCode };
            }
            return error;
        }
    }
}
