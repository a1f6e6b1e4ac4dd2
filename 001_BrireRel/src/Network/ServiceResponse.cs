/*
 * Result of one HTTP call: the status code, the raw body, a typed Value and an ApiException;
 * SetValueFromJson fills Value by deserializing a JSON string into T.
 */
using System.Net;
using BrireRel.Model;
using Newtonsoft.Json;

namespace BrireRel.Network
{
	public class ServiceResponse<T> : IServiceResponse
	{
		public ServiceResponse ()
		{
		}

		public HttpStatusCode StatusCode
		{
			get;
			set;
		}

        public T Value
        {
            get;
            set;
        }

		public string Content
		{
			get;
			set;
		}

		public ApiException Error
		{
			get;
			set;
		}

		public void SetValueFromJson(string json)
		{
			Value = JsonConvert.DeserializeObject<T>(json);
		}
	}
}
