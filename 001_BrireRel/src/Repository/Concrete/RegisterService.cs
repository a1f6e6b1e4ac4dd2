/*
 * Wraps the account endpoints of the web API: registration, login and logoff, profile read and
 * write, SMS and phone-change codes, password reset, and the homeroom-teacher actions. Most
 * methods build a client on the API_URL base with a JSON Accept header, optionally put the stored
 * session cookie into the request, then post or get. Each fills a ServiceResponse with the status,
 * the raw body and either a deserialized Value or an ApiException from NetworkUtility.
 * Settings.ApplicationCookieSettings is the shared state: Register, Login and PostUserDetail write
 * it from the response, and Logoff clears it. Six methods return an empty response without any
 * request while it is empty, and Login also copies the returned profile into Settings through
 * SaveUserSettings.
 */
using System;
using BrireRel.Model;
using Newtonsoft.Json;
using System.Threading.Tasks;
using BrireRel.Repository.Abstract;
using Newtonsoft.Json.Serialization;
using BrireRel.Network;
using BrireRel.Helpers;
using System.Net;
using System.Net.Http;

namespace BrireRel.Repository.Concrete
{
    /// <summary>
    /// Every method builds its own HttpClient and CookieContainer, so no cookie survives between
    /// calls except the session value kept in Settings.ApplicationCookieSettings. That value is
    /// copied into the container before a request and read back after the calls that can refresh
    /// it. Error is set only on failure.
    /// The homeroom teacher's paths (chosen once; POST, session cookie sent, bool reply):
    /// /ApiAccount/SetKdb?newKdbId=&amp;oldKdbId=, /ApiAccount/AcceptMember?userId=,
    /// /ApiAccount/RefuseMember?userId=
    /// </summary>
    public class RegisterService : IRegisterService
	{
		#region Constants
		/// <summary>
		/// Each path starts with '/', so it resolves from the host root of API_URL; any path
		/// segment in API_URL is replaced, not extended.
		/// </summary>
		private const string SERVICE_ADDRESS = "/ApiAccount/Register";
		private const string SERVICE_ADDRESS_USERDETAIL = "/ApiAccount/SaveUserProfile";
		private const string SERVICE_ADDRESS_LOGIN = "/ApiAccount/Login";
		private const string SERVICE_ADDRESS_LOGOFF = "/ApiAccount/Logoff";
		private const string SERVICE_ADDRESS_SMS = "/ApiAccount/SendSmsMessage";
		private const string SERVICE_ADDRESS_RESET_PASSWORD = "/ApiAccount/ResetPassword";
		private const string SERVICE_ADDRESS_VALID_COOKIE = "/ApiAccount/IsValid";
		private const string SERVICE_ADDRESS_ISKDB = "/ApiAccount/IsKdb";
		private const string SERVICE_ADDRESS_GET_USER = "/ApiAccount/GetUserProfile";
		private const string SERVICE_ADDRESS_GET_VERIFY_CODE = "/ApiAccount/SendChangePhonenumberCode";
		private const string SERVICE_ADDRESS_POST_PHONE = "/ApiAccount/VerifyPhoneNumber";
		private const string SERVICE_ADDRESS_SET_KDB = "/ApiAccount/SetKdb";
		private const string SERVICE_ADDRESS_ACCEPT_MEMBER = "/ApiAccount/AcceptMember";
		private const string SERVICE_ADDRESS_REFUSE_MEMBER = "/ApiAccount/RefuseMember";
		#endregion

		#region Constructors
		/// <summary>
		/// Keeps no fields; the only state shared between calls lives in Settings.
		/// </summary>
		public RegisterService ()
		{
		}
		#endregion

		#region IRegisterService implementations
		/// <summary>
		/// Posts the user as JSON. On success the session cookie is stored and Value holds the new
		/// account (name, phone, id). On failure Error holds the server's message.
		/// </summary>
		public async Task<ServiceResponse<User>> Register(User user)
		{
			CookieContainer cookieContainer = new CookieContainer();
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			// The handler must own this container so that a Set-Cookie on the response lands where
			// the success branch reads it.
			httpClientHandler.CookieContainer = cookieContainer;
			HttpClient client = new HttpClient(httpClientHandler);
			client.BaseAddress = new Uri(BrireRel.Network.ApiConstants.API_URL);
			client.DefaultRequestHeaders.Add ("Accept", "application/json");
			HttpResponseMessage response = new HttpResponseMessage();
			var serviceResponse = new BrireRel.Network.ServiceResponse<User>();
			// PostAsJsonAsync serializes the whole User object into the JSON request body.
			response = await client.PostAsJsonAsync(SERVICE_ADDRESS, user);
			// The body is read into a string before the client is disposed and kept in Content on
			// both outcomes, so callers can see the server's text on failure too.
			var responseContent = await response.Content.ReadAsStringAsync();

			// parse the response
			if (response.IsSuccessStatusCode)
			{
				// Only cookies the container would send to the base address come back; the first
				// one named APP_COOKIE_NAME replaces the stored session, and if none arrived the
				// previous value stays.
				CookieCollection cookies= cookieContainer.GetCookies(new System.Uri(client.BaseAddress.AbsoluteUri));
				foreach (Cookie cookie in cookies) 
				{
					if (cookie.Name == ConstantValue.APP_COOKIE_NAME) 
					{
						Settings.ApplicationCookieSettings = cookie.Value;
						break;
					}
				}
				// A body of JSON null yields a null Value even when the status is a success.
				serviceResponse.Value = JsonConvert.DeserializeObject<User>(responseContent);
			}
			else
			{
				// if error, parse the returned details
				serviceResponse.Error = NetworkUtility.CreateApiException(response);
			}
			// Disposing the client also disposes the handler and its container; by this point the
			// cookie has already been copied into Settings.
			client.Dispose ();

			// Status and body are set on both branches; they are plain values already taken from
			// the response, so disposal does not affect them.
			serviceResponse.StatusCode = response.StatusCode;
			serviceResponse.Content = responseContent;

			return serviceResponse;
        }

		/// <summary>
		/// Sends the stored session cookie with the profile. On success Value stays at its default
		/// false, so success has to be read from Error, not Value.
		/// </summary>
		public async Task<ServiceResponse<bool>> PostUserDetail(UserDetail userDetail)
		{
			CookieContainer cookieContainer = new CookieContainer();
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			httpClientHandler.CookieContainer = cookieContainer;
			HttpClient client = new HttpClient(httpClientHandler);
			client.BaseAddress = new Uri(BrireRel.Network.ApiConstants.API_URL);
			client.DefaultRequestHeaders.Add ("Accept", "application/json");
			CookieCollection cookies = new CookieCollection ();
			// The stored session is sent as the only cookie, whether or not it is empty.
			var cookieValue = Settings.ApplicationCookieSettings;
			Cookie cookie = new Cookie (ConstantValue.APP_COOKIE_NAME, cookieValue);
			cookies.Add (cookie);
			cookieContainer.Add (new Uri(client.BaseAddress.AbsoluteUri), cookies);

			HttpResponseMessage response = new HttpResponseMessage();
			var serviceResponse = new BrireRel.Network.ServiceResponse<bool>();
			response = await client.PostAsJsonAsync(SERVICE_ADDRESS_USERDETAIL, userDetail);
			var responseContent = await response.Content.ReadAsStringAsync();

			// parse the response
			if (response.IsSuccessStatusCode)
			{
				// The container still holds the cookie that was sent, so when the server sends no
				// new one, the same value is saved again.
				cookies= cookieContainer.GetCookies(new System.Uri(client.BaseAddress.AbsoluteUri));
				foreach (Cookie c in cookies) 
				{
					if (c.Name == ConstantValue.APP_COOKIE_NAME) 
					{
						Settings.ApplicationCookieSettings = c.Value;
						break;
					}
				}
			}
			else
			{
				// if error, parse the returned details
				serviceResponse.Error = NetworkUtility.CreateApiException(response);
			}
			client.Dispose ();

			serviceResponse.StatusCode = response.StatusCode;
			serviceResponse.Content = responseContent;

			return serviceResponse;
		}

		/// <summary>
		/// Login sends no stored cookie, and a successful response supplies a new one. On success
		/// both the cookie and the user's fields are saved in Settings; on failure Error is set.
		/// </summary>
		public async Task<ServiceResponse<UserDetail>> Login(User user)
		{
			CookieContainer cookieContainer = new CookieContainer();
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			httpClientHandler.CookieContainer = cookieContainer;
			HttpClient client = new HttpClient(httpClientHandler);
			client.BaseAddress = new Uri(BrireRel.Network.ApiConstants.API_URL);
			client.DefaultRequestHeaders.Add ("Accept", "application/json");
			HttpResponseMessage response = new HttpResponseMessage();
			var serviceResponse = new BrireRel.Network.ServiceResponse<UserDetail>();
			// No session cookie is added here, so the login never carries an earlier session.
			response = await client.PostAsJsonAsync(SERVICE_ADDRESS_LOGIN, user);
			var responseContent = await response.Content.ReadAsStringAsync();

			// parse the response
			if (response.IsSuccessStatusCode)
			{
				CookieCollection cookies= cookieContainer.GetCookies(new System.Uri(client.BaseAddress.AbsoluteUri));
				foreach (Cookie cookie in cookies) 
				{
					if (cookie.Name == ConstantValue.APP_COOKIE_NAME) 
					{
						Settings.ApplicationCookieSettings = cookie.Value;
						break;
					}
				}
				// if success return value
				serviceResponse.Value = JsonConvert.DeserializeObject<UserDetail>(responseContent);
				// Runs only after a successful status; a null Value is ignored by
				// SaveUserSettings, which leaves the earlier profile settings in place.
				SaveUserSettings(serviceResponse.Value);
			}
			else
			{
				// if error, parse the returned details
				serviceResponse.Error = NetworkUtility.CreateApiException(response);
			}
			client.Dispose ();

			serviceResponse.StatusCode = response.StatusCode;
			serviceResponse.Content = responseContent;

			return serviceResponse;
		}

		/// <summary>
		/// Asks the server to text a code. Both values travel escaped in the query string, and
		/// Value is the server's JSON boolean on success, false on failure.
		/// </summary>
		public async Task<ServiceResponse<bool>> SendSMS(string phoneNumber, string code)
		{
			CookieContainer cookieContainer = new CookieContainer();
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			httpClientHandler.CookieContainer = cookieContainer;
			HttpClient client = new HttpClient(httpClientHandler);
			client.BaseAddress = new Uri(BrireRel.Network.ApiConstants.API_URL);
			client.DefaultRequestHeaders.Add ("Accept", "application/json");
			// The stored session is attached without the empty check that the later methods make,
			// so the request is sent even when there is no session.
			var c = new Cookie (ConstantValue.APP_COOKIE_NAME, Settings.ApplicationCookieSettings);
			cookieContainer.Add (new Uri(client.BaseAddress.AbsoluteUri), c);

			// With phoneNumber "+86 138" the query becomes ?phoneNumber=%2B86%20138&code=...,
			// because EscapeQueryValue percent-encodes the plus and the space.
			var smsServiceUrl = SERVICE_ADDRESS_SMS + "?phoneNumber=" + EscapeQueryValue(phoneNumber) + "&code=" + EscapeQueryValue(code);

			HttpResponseMessage response = new HttpResponseMessage();
			var serviceResponse = new BrireRel.Network.ServiceResponse<bool>();
			// The body is the JSON-encoded empty string; every input is carried in the URL.
			response = await client.PostAsJsonAsync(smsServiceUrl, "");
			var responseContent = await response.Content.ReadAsStringAsync();

			// parse the response
			// if error return error
			if (!response.IsSuccessStatusCode)
			{
				// Set explicitly, although false is already the default for bool.
				serviceResponse.Value = false;
				serviceResponse.Error = NetworkUtility.CreateApiException(response);
			}
			else
			{
				// if success return value
				serviceResponse.Value = JsonConvert.DeserializeObject<bool>(responseContent);
			}
			client.Dispose ();

			serviceResponse.StatusCode = response.StatusCode;
			serviceResponse.Content = responseContent;

			return serviceResponse;
		}

		/// <summary>
		/// Posts accountName as a query value with no session cookie and returns the deserialized
		/// User.
		/// </summary>
		public async Task<ServiceResponse<User>> RetrieveCode(string accountName)
		{
			CookieContainer cookieContainer = new CookieContainer();
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			httpClientHandler.CookieContainer = cookieContainer;
			HttpClient client = new HttpClient(httpClientHandler);
			client.BaseAddress = new Uri(BrireRel.Network.ApiConstants.API_URL);
			client.DefaultRequestHeaders.Add ("Accept", "application/json");
			HttpResponseMessage response = new HttpResponseMessage();
			var serviceResponse = new BrireRel.Network.ServiceResponse<User>();
			// The path is SERVICE_ADDRESS, the same one Register posts to, here with the account
			// name in the query and an empty JSON body.
			var accountNameService = SERVICE_ADDRESS + "?accountName=" + EscapeQueryValue(accountName);
			response = await client.PostAsJsonAsync(accountNameService, "");
			var responseContent = await response.Content.ReadAsStringAsync();

			// parse the response
			// if error return error
			if (!response.IsSuccessStatusCode)
			{
				// On failure it returns right away with only Error set, so StatusCode stays at its
				// default of 0 and Content stays null.
				serviceResponse.Error = NetworkUtility.CreateApiException(response);
				client.Dispose ();
				return serviceResponse;
			}

			// if success return value
			serviceResponse.Value = JsonConvert.DeserializeObject<User>(responseContent);
			client.Dispose ();

			serviceResponse.StatusCode = response.StatusCode;
			serviceResponse.Content = responseContent;

			return serviceResponse;
		}

		/// <summary>
		/// Posts the account name, new password and code as escaped query values, with no cookie;
		/// the account name is sent under the parameter name phonenumber.
		/// </summary>
		public async Task<ServiceResponse<bool>> ResetPassword(string accountName, string password, string code)
		{
			CookieContainer cookieContainer = new CookieContainer();
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			httpClientHandler.CookieContainer = cookieContainer;
			HttpClient client = new HttpClient(httpClientHandler);
			client.BaseAddress = new Uri(BrireRel.Network.ApiConstants.API_URL);
			client.DefaultRequestHeaders.Add ("Accept", "application/json");
			HttpResponseMessage response = new HttpResponseMessage();
			var serviceResponse = new BrireRel.Network.ServiceResponse<bool>();
			// For accountName "x", password "p&q" and code "12" the URL ends
			// ?phonenumber=x&password=p%26q&code=12; without escaping, the & in the password would
			// start a new parameter.
			var phoneNumberService = SERVICE_ADDRESS_RESET_PASSWORD + "?phonenumber=" + EscapeQueryValue(accountName) + "&password=" + EscapeQueryValue(password) +"&code=" + EscapeQueryValue(code);
			response = await client.PostAsJsonAsync(phoneNumberService, "");
			var responseContent = await response.Content.ReadAsStringAsync();

			// parse the response
			// if not success return error
			if (!response.IsSuccessStatusCode)
			{
				serviceResponse.Value = false;
				serviceResponse.Error = NetworkUtility.CreateApiException(response);
			}
			else
			{
				// if success return value
				serviceResponse.Value = JsonConvert.DeserializeObject<bool>(responseContent);
			}

			client.Dispose ();
			serviceResponse.StatusCode = response.StatusCode;
			serviceResponse.Content = responseContent;

			return serviceResponse;
		}

		/// <summary>
		/// Asks the server, by GET, whether the stored session is still accepted.
		/// </summary>
		public async Task<ServiceResponse<bool>> ValidCookie()
		{
			CookieContainer cookieContainer = new CookieContainer();
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			httpClientHandler.CookieContainer = cookieContainer;

			var client = new HttpClient(httpClientHandler);
			client.BaseAddress = new Uri(BrireRel.Network.ApiConstants.API_URL);
			client.DefaultRequestHeaders.Add ("Accept", "application/json");
			CookieCollection cookies = new CookieCollection ();
			var cookieValue = Settings.ApplicationCookieSettings;
			// With no stored session no request is made, and the returned response has Value
			// false, Error null and StatusCode 0. A caller that checks only Error therefore sees
			// no error; Value false is the signal.
			if (string.IsNullOrEmpty(cookieValue))
			{
				client.Dispose ();
				return new ServiceResponse<bool>();
			}
			Cookie cookie = new Cookie (ConstantValue.APP_COOKIE_NAME, cookieValue);
			cookies.Add (cookie);
			cookieContainer.Add (new Uri(client.BaseAddress.AbsoluteUri), cookies);

			HttpResponseMessage response = new HttpResponseMessage();
			var serviceResponse = new BrireRel.Network.ServiceResponse<bool>();
			// A GET carries no body, so only the cookie identifies the session.
			response = await client.GetAsync(SERVICE_ADDRESS_VALID_COOKIE);
			// A body of true or false becomes Value; a body that is not a JSON boolean makes
			// JsonConvert throw.
			var responseContent = await response.Content.ReadAsStringAsync();

			// parse the response
			// if not success return error
			if (!response.IsSuccessStatusCode)
			{
				serviceResponse.Value = false;
				serviceResponse.Error = NetworkUtility.CreateApiException(response);
			}
			else
			{
				// if success return value
				serviceResponse.Value = JsonConvert.DeserializeObject<bool>(responseContent);
			}

			client.Dispose ();
			serviceResponse.StatusCode = response.StatusCode;
			serviceResponse.Content = responseContent;

			return serviceResponse;
		}

		public async Task<ServiceResponse<bool>> Logoff()
		{
			CookieContainer cookieContainer = new CookieContainer();
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			httpClientHandler.CookieContainer = cookieContainer;

			var client = new HttpClient(httpClientHandler);
			client.BaseAddress = new Uri(BrireRel.Network.ApiConstants.API_URL);
			client.DefaultRequestHeaders.Add ("Accept", "application/json");
			CookieCollection cookies = new CookieCollection ();
			var cookieValue = Settings.ApplicationCookieSettings;
			// Without a session there is nothing to end, and the stored value is left as it is.
			if (string.IsNullOrEmpty(cookieValue))
			{
				client.Dispose ();
				return new ServiceResponse<bool>();
			}
			Cookie cookie = new Cookie (ConstantValue.APP_COOKIE_NAME, cookieValue);
			cookies.Add (cookie);
			cookieContainer.Add (new Uri(client.BaseAddress.AbsoluteUri), cookies);

			HttpResponseMessage response = new HttpResponseMessage();
			var serviceResponse = new BrireRel.Network.ServiceResponse<bool>();
			// Sends the session being ended as its cookie, with an empty JSON body.
			response = await client.PostAsJsonAsync(SERVICE_ADDRESS_LOGOFF, "");
			var responseContent = await response.Content.ReadAsStringAsync();

			// parse the response
			// if not ok, error... return error
			if (!response.IsSuccessStatusCode)
			{
				// Only a successful status clears the stored session below; on failure it is kept,
				// so later calls still send it.
				serviceResponse.Value = false;
				serviceResponse.Error = NetworkUtility.CreateApiException(response);
			}
			else
			{
				// if success, set cookie empty
				Settings.ApplicationCookieSettings = "";
				// if success return value
				serviceResponse.Value = JsonConvert.DeserializeObject<bool>(responseContent);
			}

			client.Dispose ();
			serviceResponse.StatusCode = response.StatusCode;
			serviceResponse.Content = responseContent;

			return serviceResponse;
		}

		/// <summary>
		/// Posts subjectId as an escaped query value with the session cookie and returns the
		/// server's boolean for that subject.
		/// </summary>
		public async Task<ServiceResponse<bool>> IsKDB(string subjectId)
		{
			CookieContainer cookieContainer = new CookieContainer();
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			httpClientHandler.CookieContainer = cookieContainer;

			var client = new HttpClient(httpClientHandler);
			client.BaseAddress = new Uri(BrireRel.Network.ApiConstants.API_URL);
			client.DefaultRequestHeaders.Add ("Accept", "application/json");
			CookieCollection cookies = new CookieCollection ();
			var cookieValue = Settings.ApplicationCookieSettings;
			if (string.IsNullOrEmpty(cookieValue))
			{
				client.Dispose ();
				return new ServiceResponse<bool>();
			}
			Cookie cookie = new Cookie (ConstantValue.APP_COOKIE_NAME, cookieValue);
			cookies.Add (cookie);
			cookieContainer.Add (new Uri(client.BaseAddress.AbsoluteUri), cookies);

			HttpResponseMessage response = new HttpResponseMessage();
			var serviceResponse = new BrireRel.Network.ServiceResponse<bool>();
			// Example: subjectId "s 1" gives /ApiAccount/IsKdb?subjectId=s%201.
			response = await client.PostAsJsonAsync(SERVICE_ADDRESS_ISKDB + "?subjectId=" + EscapeQueryValue(subjectId), "");
			var responseContent = await response.Content.ReadAsStringAsync();

			// parse the response
			// if not ok, error... return error
			if (!response.IsSuccessStatusCode)
			{
				serviceResponse.Value = false;
				serviceResponse.Error = NetworkUtility.CreateApiException(response);
			}
			else
			{
				// if success return value
				serviceResponse.Value = JsonConvert.DeserializeObject<bool>(responseContent);
			}

			client.Dispose ();
			serviceResponse.StatusCode = response.StatusCode;
			serviceResponse.Content = responseContent;

			return serviceResponse;
		}

		/// <summary>
		/// Without a stored cookie Value is null and no request is made. After a failed request Error
		/// is set.
		/// </summary>
		public async Task<ServiceResponse<UserDetail>> GetUser(string userId)
		{
			CookieContainer cookieContainer = new CookieContainer();
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			httpClientHandler.CookieContainer = cookieContainer;

			var client = new HttpClient(httpClientHandler);
			client.BaseAddress = new Uri(BrireRel.Network.ApiConstants.API_URL);
			client.DefaultRequestHeaders.Add ("Accept", "application/json");
			CookieCollection cookies = new CookieCollection ();
			var cookieValue = Settings.ApplicationCookieSettings;
			if (string.IsNullOrEmpty(cookieValue))
			{
				client.Dispose ();
				return new ServiceResponse<UserDetail>();
			}
			Cookie cookie = new Cookie (ConstantValue.APP_COOKIE_NAME, cookieValue);
			cookies.Add (cookie);
			cookieContainer.Add (new Uri(client.BaseAddress.AbsoluteUri), cookies);

			HttpResponseMessage response = new HttpResponseMessage();
			var serviceResponse = new BrireRel.Network.ServiceResponse<UserDetail>();
			// The userId is escaped, so an id such as "a b" is sent as a%20b.
			response = await client.GetAsync(SERVICE_ADDRESS_GET_USER + "?userId=" + EscapeQueryValue(userId));
			var responseContent = await response.Content.ReadAsStringAsync();

			// parse the response
			// if not ok, error... return error
			if (!response.IsSuccessStatusCode)
			{
				// Value stays null here, whereas the bool methods read false on failure.
				serviceResponse.Error = NetworkUtility.CreateApiException(response);
			}
			else
			{
				// if success return value
				serviceResponse.Value = JsonConvert.DeserializeObject<UserDetail>(responseContent);
			}

			client.Dispose ();
			serviceResponse.StatusCode = response.StatusCode;
			serviceResponse.Content = responseContent;

			return serviceResponse;
		}

		/// <summary>
		/// Requests a phone-change code for cellNumber, sent with the session cookie under the
		/// query name mobilephone.
		/// </summary>
		public async Task<ServiceResponse<bool>> GetChangeCellCode(string cellNumber)
		{
			CookieContainer cookieContainer = new CookieContainer();
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			httpClientHandler.CookieContainer = cookieContainer;

			var client = new HttpClient(httpClientHandler);
			client.BaseAddress = new Uri(BrireRel.Network.ApiConstants.API_URL);
			client.DefaultRequestHeaders.Add ("Accept", "application/json");
			CookieCollection cookies = new CookieCollection ();
			var cookieValue = Settings.ApplicationCookieSettings;
			if (string.IsNullOrEmpty(cookieValue))
			{
				client.Dispose ();
				return new ServiceResponse<bool>();
			}
			Cookie cookie = new Cookie (ConstantValue.APP_COOKIE_NAME, cookieValue);
			cookies.Add (cookie);
			cookieContainer.Add (new Uri(client.BaseAddress.AbsoluteUri), cookies);

			HttpResponseMessage response = new HttpResponseMessage();
			var serviceResponse = new BrireRel.Network.ServiceResponse<bool>();
			// A null cellNumber still sends the request, with an empty mobilephone value.
			response = await client.PostAsJsonAsync(SERVICE_ADDRESS_GET_VERIFY_CODE + "?mobilephone="+ EscapeQueryValue(cellNumber), "");
			var responseContent = await response.Content.ReadAsStringAsync();

			// parse the response
			// if not ok, error... return error
			if (!response.IsSuccessStatusCode)
			{
				serviceResponse.Value = false;
				serviceResponse.Error = NetworkUtility.CreateApiException(response);
			}
			else
			{
				// if success return value
				serviceResponse.Value = JsonConvert.DeserializeObject<bool>(responseContent);
			}

			client.Dispose ();
			serviceResponse.StatusCode = response.StatusCode;
			serviceResponse.Content = responseContent;

			return serviceResponse;
		}

		/// <summary>
		/// Sends the VerifyPhoneNumber object as the JSON body with the session cookie and returns
		/// the server's boolean.
		/// </summary>
		public async Task<ServiceResponse<bool>> PostPhoneNumber(VerifyPhoneNumber phoneNumber)
		{
			CookieContainer cookieContainer = new CookieContainer();
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			httpClientHandler.CookieContainer = cookieContainer;

			var client = new HttpClient(httpClientHandler);
			client.BaseAddress = new Uri(BrireRel.Network.ApiConstants.API_URL);
			client.DefaultRequestHeaders.Add ("Accept", "application/json");
			CookieCollection cookies = new CookieCollection ();
			var cookieValue = Settings.ApplicationCookieSettings;
			if (string.IsNullOrEmpty(cookieValue))
			{
				client.Dispose ();
				return new ServiceResponse<bool>();
			}
			Cookie cookie = new Cookie (ConstantValue.APP_COOKIE_NAME, cookieValue);
			cookies.Add (cookie);
			cookieContainer.Add (new Uri(client.BaseAddress.AbsoluteUri), cookies);

			HttpResponseMessage response = new HttpResponseMessage();
			var serviceResponse = new BrireRel.Network.ServiceResponse<bool>();
			response = await client.PostAsJsonAsync(SERVICE_ADDRESS_POST_PHONE, phoneNumber);
			var responseContent = await response.Content.ReadAsStringAsync();

			// parse the response
			// if not ok, error... return error
			if (!response.IsSuccessStatusCode)
			{
				serviceResponse.Value = false;
				serviceResponse.Error = NetworkUtility.CreateApiException(response);
			}
			else
			{
				// if success return value
				serviceResponse.Value = JsonConvert.DeserializeObject<bool>(responseContent);
			}

			client.Dispose ();
			serviceResponse.StatusCode = response.StatusCode;
			serviceResponse.Content = responseContent;

			return serviceResponse;
		}


		/// <summary>
		/// Unlike the methods above it is not async; it hands the escaped path to
		/// HttpClientExtensions.PostWithToken and returns that task as is. Example: newKdbId "12"
		/// with a null oldKdbId gives ?newKdbId=12&amp;oldKdbId= because null escapes to empty.
		/// </summary>
		public Task<ServiceResponse<bool>> SetKdb(string newKdbId, string oldKdbId)
		{
			return Network.HttpClientExtensions.PostWithToken<bool>(SERVICE_ADDRESS_SET_KDB + "?newKdbId=" + EscapeQueryValue(newKdbId) + "&oldKdbId=" + EscapeQueryValue(oldKdbId), "");
		}

		/// <summary>
		/// Accepts the member by posting to the AcceptMember path through the same PostWithToken
		/// route.
		/// </summary>
		public Task<ServiceResponse<bool>> SetMemberRequest(string userId)
		{
			return Network.HttpClientExtensions.PostWithToken<bool>(SERVICE_ADDRESS_ACCEPT_MEMBER + "?userId=" + EscapeQueryValue(userId), "");
		}

		/// <summary>
		/// Same route as SetMemberRequest, but to the RefuseMember path.
		/// </summary>
		public Task<ServiceResponse<bool>> SetMemberRefuse(string userId)
		{
			return Network.HttpClientExtensions.PostWithToken<bool>(SERVICE_ADDRESS_REFUSE_MEMBER + "?userId=" + EscapeQueryValue(userId), "");
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Copies the signed-in user's profile into the settings the pages read; the avatar is kept
		/// as a full URL.
		/// </summary>
		private static void SaveUserSettings(UserDetail user)
		{
			// A null profile, such as one from a JSON null body, changes no setting.
			if (user == null)
			{
				return;
			}
			// UserId is copied as is; every string field after it is stored as empty rather than
			// null.
			Settings.UserIDSettings = user.UserId;
			Settings.UserFullnameSettings = user.FullName ?? string.Empty;
			Settings.UserStudentNumberSettings = user.StudentNo ?? string.Empty;
			Settings.UserGenderSettings = user.Gender ?? string.Empty;
			Settings.UserPhoneSettings = user.PhoneNumber ?? string.Empty;
			// Example: an Avatar of "/u/1.png" is stored as SERVER_HOST + "/u/1.png"; a null or
			// empty Avatar stays empty instead of becoming the bare host.
			Settings.UserAvatarSettings = string.IsNullOrEmpty(user.Avatar) ? string.Empty : ConstantValue.SERVER_HOST + user.Avatar;
			Settings.UserProvinceSettings = user.Province ?? string.Empty;
			Settings.UserCitySettings = user.City ?? string.Empty;
			Settings.UserDistrictSettings = user.District ?? string.Empty;
			Settings.UserSchoolSettings = user.School ?? string.Empty;
			Settings.UserSchoolIdSettings = user.SchoolId ?? string.Empty;
			Settings.UserGradeSettings = user.Grade ?? string.Empty;
			Settings.UserGradeIdSettings = user.GradeId ?? string.Empty;
			Settings.UserClassSettings = user.Class ?? string.Empty;
			Settings.UserClassIdSettings = user.ClassId ?? string.Empty;
			Settings.UserStatusSettings = user.Status ?? string.Empty;
		}

		/// <summary>
		/// Null becomes an empty value, and anything else is percent-encoded by
		/// Uri.EscapeDataString, so "a b&amp;c" becomes "a%20b%26c" and cannot split into extra
		/// query parameters.
		/// </summary>
		internal static string EscapeQueryValue(string value)
		{
			return value == null ? string.Empty : Uri.EscapeDataString(value);
		}
		#endregion
	}
}
