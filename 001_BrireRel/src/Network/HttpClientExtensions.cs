/*
 * Extension methods that send HTTP requests and wrap each reply in a ServiceResponse carrying the
 * status code and either a Value or an Error built by NetworkUtility.CreateApiException. The JSON
 * helpers set the client's Timeout and add a JSON Accept header to the client's default headers
 * before sending. The token helpers prefix ApiConstants.API_URL and pass through SendWithToken,
 * which adds the stored session cookie and lets the reply type parse its own JSON. GetWithToken
 * and PostWithToken create a client per call and dispose it once the reply has been read.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Collections.Generic;
using Newtonsoft.Json;
using BrireRel.Helpers;
using System.Text;
using System.Threading;

namespace BrireRel.Network
{
	public static class HttpClientExtensions
	{
		/// <summary>
		/// Used both as the Accept media type and as the content type of every JSON request body
		/// built here.
		/// </summary>
		public static string DATA_FORMAT = "application/json";
		public static string DATA_FORMAT_MULTIPART = "multipart/form-data";

		/// <summary>
		/// Get json 形式のデータ取得
		/// </summary>
		public static async Task<ServiceResponse<T>> GetAsyncJson<T>(this HttpClient client, string url)
		{
			ServiceResponse<T> result = new ServiceResponse<T>();

			var msg = new HttpRequestMessage(HttpMethod.Get, url);
            client.Timeout = ConstantValue.REQUEST_TIME_OUT;
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(DATA_FORMAT));

			// SendAsync does not throw on a 4xx or 5xx status, so success is decided by
			// IsSuccessStatusCode below.
			var response = await client.SendAsync(msg);
			// The body is read for every status but is only deserialized on success.
			string data = await response.Content.ReadAsStringAsync();

			result.StatusCode = response.StatusCode;
			if (response.IsSuccessStatusCode)
			{
				// Malformed JSON makes DeserializeObject throw, and the exception leaves the
				// method instead of landing in Error.
				result.Value = JsonConvert.DeserializeObject<T>(data);
			}
			else
			{
				var exp = NetworkUtility.CreateApiException(response);
				result.Error = exp;
			}

			return result;
		}

		/// <summary>
		/// Get json 形式のデータ取得
		/// </summary>
		public static async Task<ServiceResponse<bool>> GetAsyncJson(this HttpClient client, string url)
		{
			ServiceResponse<bool> result = new ServiceResponse<bool>();

			var msg = new HttpRequestMessage(HttpMethod.Get, url);
            client.Timeout = ConstantValue.REQUEST_TIME_OUT;
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(DATA_FORMAT));

			// The body is never read; only the status matters.
			var response = await client.SendAsync(msg);

			result.StatusCode = response.StatusCode;
			if (response.IsSuccessStatusCode)
			{
				// On failure Value keeps its default of false, so Value alone tells success apart.
				result.Value = true;
			}
			else
			{
				var exp = NetworkUtility.CreateApiException(response);
				result.Error = exp;
			}

			return result;
		}

		/// <summary>
		/// Post json 形式のデータを渡す
		/// </summary>
		public static async Task<ServiceResponse<T>> PostAsyncJson<T>(this HttpClient client, object dto, string url)
		{
			ServiceResponse<T> result = new ServiceResponse<T>();

			var msg = new HttpRequestMessage(HttpMethod.Post, url);
            client.Timeout = ConstantValue.REQUEST_TIME_OUT;
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(DATA_FORMAT));
			// A null dto serializes to the JSON text "null" and is still sent as a body.
			msg.Content = new StringContent(JsonConvert.SerializeObject(dto), Encoding.UTF8, DATA_FORMAT);
			var response = await client.SendAsync(msg);
			string data = await response.Content.ReadAsStringAsync();

			result.StatusCode = response.StatusCode;
			if (response.IsSuccessStatusCode)
			{
				result.Value = JsonConvert.DeserializeObject<T>(data);
			}
			else
			{
				var exp = NetworkUtility.CreateApiException(response);
				result.Error = exp;
			}

			return result;
		}

		/// <summary>
		/// Post json 形式のデータを渡す and response no content
		/// </summary>
		public static async Task<ServiceResponse<bool>> PostAsyncJson(this HttpClient client, object dto, string url)
		{
			ServiceResponse<bool> result = new ServiceResponse<bool>();

			var msg = new HttpRequestMessage(HttpMethod.Post, url);
            client.Timeout = ConstantValue.REQUEST_TIME_OUT;
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(DATA_FORMAT));

			// Unlike the generic overload, a null dto sends a POST with no body at all.
			if (dto != null)
			{
				msg.Content = new StringContent(JsonConvert.SerializeObject(dto), Encoding.UTF8, DATA_FORMAT);
			}
			var response = await client.SendAsync(msg);

			result.StatusCode = response.StatusCode;
			if (response.IsSuccessStatusCode)
			{
				result.Value = true;
			}
			else
			{
				var exp = NetworkUtility.CreateApiException(response);
				result.Error = exp;
			}

			return result;
		}

		/// <summary>
		/// Post 画像
		/// </summary>
		public static async Task<ServiceResponse<string>> PostAsyncFile(this HttpClient client, byte[] data, string extension, string url)
		{
			ServiceResponse<string> result = new ServiceResponse<string>();

			var msg = new HttpRequestMessage(HttpMethod.Post, url);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(DATA_FORMAT));

			var requestContent = new MultipartFormDataContent();
			var imageContent = new ByteArrayContent(data);
			// The part is named "image", and extension is passed as the multipart file name
			// argument.
			requestContent.Add(imageContent, "image", extension);
			msg.Content = requestContent;
			var response = await client.SendAsync(msg);
			string dataUploadServer = await response.Content.ReadAsStringAsync();

			// Value holds the raw reply text whatever the status, and Error is never set, so
			// callers must check StatusCode.
			result.Value = dataUploadServer;
			result.StatusCode = response.StatusCode;

			return result;
		}

		/// <summary>
		/// Get 画像
		/// </summary>
		public static async Task<ServiceResponse<byte[]>> GetAsyncFile(this HttpClient client, string url)
		{
			ServiceResponse<byte[]> result = new ServiceResponse<byte[]>();

			var msg = new HttpRequestMessage(HttpMethod.Get, url);
			var response = await client.SendAsync(msg);
            if (response.IsSuccessStatusCode)
            {
                var imageStream = await response.Content.ReadAsStreamAsync();
                using (var memoryStream = new MemoryStream())
                {
                    // The whole image is buffered in memory, and ToArray returns a byte array of
                    // exactly the copied length.
                    imageStream.CopyTo(memoryStream);
                    result.Value = memoryStream.ToArray();
                }
            }
            else
            {
                var exp = NetworkUtility.CreateApiException(response);
                result.Error = exp;
            }
            // Disposed only after the stream has been copied, so Value stays usable.
            response.Dispose();

			return result;
		}

		/// <summary>
		/// Get from API_URL + url with the session cookie; T is the ServiceResponse the service returns.
		/// </summary>
		public static Task<T> GetHttpContentWithToken<T>(this HttpClient client, string url) where T : IServiceResponse, new()
		{
			// Plain string concatenation with no separator added, so url must fit the way API_URL
			// ends.
			return client.SendWithToken<T>(new HttpRequestMessage(HttpMethod.Get, ApiConstants.API_URL + url));
		}

		/// <summary>
		/// Post dto as json to API_URL + url with the session cookie.
		/// </summary>
		public static Task<T> PostHttpContentWithToken<T>(this HttpClient client, string url, object dto) where T : IServiceResponse, new()
		{
			var msg = new HttpRequestMessage(HttpMethod.Post, ApiConstants.API_URL + url);
			msg.Content = new StringContent(JsonConvert.SerializeObject(dto), Encoding.UTF8, DATA_FORMAT);
			// The JSON body is attached before SendWithToken adds headers and sends the message.
			return client.SendWithToken<T>(msg);
		}

		/// <summary>
		/// GetHttpContentWithToken on a client of its own, disposed after the reply.
		/// </summary>
		public static async Task<ServiceResponse<T>> GetWithToken<T>(string url)
		{
			using (var client = new HttpClient())
			{
				// Awaiting inside the using keeps the client alive until the reply body has been
				// read into the result.
				return await client.GetHttpContentWithToken<ServiceResponse<T>>(url);
			}
		}

		/// <summary>
		/// PostHttpContentWithToken on a client of its own, disposed after the reply.
		/// </summary>
		public static async Task<ServiceResponse<T>> PostWithToken<T>(string url, object dto)
		{
			using (var client = new HttpClient())
			{
				return await client.PostHttpContentWithToken<ServiceResponse<T>>(url, dto);
			}
		}

		/// <summary>
		/// A success reply's json is parsed into Value; any other status gives Error.
		/// </summary>
		static async Task<T> SendWithToken<T>(this HttpClient client, HttpRequestMessage msg) where T : IServiceResponse, new()
		{
			T result = new T();

			// The Accept header goes on this message, not on the client's defaults.
			client.Timeout = ConstantValue.REQUEST_TIME_OUT;
			msg.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(DATA_FORMAT));
			var cookie = Settings.ApplicationCookieSettings;
			if (!string.IsNullOrEmpty(cookie))
			{
				// The cookie is sent as "name=value" only when a value is stored; otherwise the
				// request goes without it.
				msg.Headers.Add("Cookie", ConstantValue.APP_COOKIE_NAME + "=" + cookie);
			}
			var response = await client.SendAsync(msg);

			result.StatusCode = response.StatusCode;
			// The raw body is kept on both success and failure, so error payloads stay readable by
			// callers.
			result.Content = await response.Content.ReadAsStringAsync();
			if (response.IsSuccessStatusCode)
			{
				// An empty reply (204) leaves Value at its default.
				if (!string.IsNullOrEmpty(result.Content))
				{
					// Parsing is left to the result type through SetValueFromJson.
					result.SetValueFromJson(result.Content);
				}
			}
			else
			{
				// On failure Value is left unset, and Error plus Content describe the reply.
				result.Error = NetworkUtility.CreateApiException(response);
			}

			return result;
		}

		/// <summary>
		/// Get string データ
		/// </summary>
		public static async Task<string> GetStringAsync(this HttpClient client, string url)
		{
			var msg = new HttpRequestMessage(HttpMethod.Get, url);
			// No timeout or Accept header is set here, so the client's current settings apply.
			var response = await client.SendAsync(msg);

			string data = await response.Content.ReadAsStringAsync();

			// The body is returned whatever the status, with no status check or error wrapping.
			return data;
		}

	}
}
