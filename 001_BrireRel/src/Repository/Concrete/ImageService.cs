/*
 * Sends image bytes to the server as multipart uploads and downloads image bytes from a given URL.
 * Each of the three public methods sets up a cookie container with the app cookie for the server
 * host, makes one request through a short-lived HttpClient, and wraps the outcome in a
 * ServiceResponse. A success status fills Value, a failure status sets Error from the response,
 * and a thrown exception is logged and turned into a generic network error. No state is kept
 * between calls, so the methods can be called in any order and each call is independent.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrireRel.Network;
using System.Net;
using System.Net.Http;
using System.IO;
using System.Net.Http.Headers;
using BrireRel.Helpers;
using Autofac;
using BrireRel.Repository.Abstract;

namespace BrireRel.Repository.Concrete
{
    /// <summary>
    /// Each method builds its own HttpClient with a fresh CookieContainer holding only the session
    /// cookie. Value holds the result (the stored file's server path, or the image bytes); Error is
    /// set on a failed status or a thrown request.
    /// </summary>
    public class ImageService : IImageService
    {
        /// <summary>
        /// Relative paths that are appended to ApiConstants.API_URL. FetchImage does not use them
        /// because it takes a full URL from its caller.
        /// </summary>
        private const string SERVICE_ADDRESS = "/ApiAccount/UploadAvatar";
        private const string SERVICE_ADDRESS_ANSWERIMAGE_UPLOAD = "/Answer/UploadPicture";

        public ImageService()
        {

        }

        #region UploadImage
        /// <summary>
        /// Posts the avatar as multipart form data together with the current user name. The reply,
        /// a JSON string, is the stored file's server path. When the request throws, the message
        /// is logged and Error carries the network error text.
        /// </summary>
        public async Task<ServiceResponse<string>> UploadImage(byte[] data)
        {
            try
            {
                var cookieContainer = new CookieContainer();
                System.Net.Http.HttpClientHandler handler = new System.Net.Http.HttpClientHandler()
                {
                    CookieContainer = cookieContainer
                };
                // The cookie is bound to the SERVER_HOST URI. The container only sends it on
                // requests whose host and path match that URI, so the upload URLs built from
                // API_URL must point at the same host for the session to reach the server.
                cookieContainer.Add(new Uri(ConstantValue.SERVER_HOST), new Cookie(ConstantValue.APP_COOKIE_NAME, Settings.ApplicationCookieSettings));

                // Disposing the HttpClient also disposes the handler passed to it, because that is
                // the default, so every call builds and releases its own connection stack.
                using (HttpClient httpClient = new HttpClient(handler))
                {
                    // A request that runs past 30 seconds is cancelled with a
                    // TaskCanceledException. The general catch below picks that up and turns it
                    // into the network error response.
                    httpClient.Timeout = TimeSpan.FromSeconds(30);

                    MultipartFormDataContent form = new MultipartFormDataContent();

                    // The user name is sent as a plain text part named "userName", ahead of the
                    // file part.
                    HttpContent content = new StringContent(Settings.UserNameSettings);

                    
                    form.Add(content, "userName");
                  
                    Guid token = Guid.NewGuid();
                    // A new GUID gives each upload a distinct file name of the form "<guid>.jpg".
                    // The extension is always .jpg, whatever format the bytes are in.
                    string fileName = token.ToString() + ".jpg";
                    content = new ByteArrayContent(data);
                    // The Content-Disposition header is built by hand as form-data with the field
                    // name "Filedata" and the generated file name. Because form.Add is called
                    // without a name, this header is what the server reads to find the file field.
                    content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
                    content.Headers.ContentDisposition.Parameters.Add(new NameValueHeaderValue("name", "Filedata"));
                    content.Headers.ContentDisposition.Parameters.Add(new NameValueHeaderValue("filename", fileName));
                    form.Add(content);
                    
                                
                    // String.Format with no arguments returns the path unchanged, so the URL is
                    // just API_URL followed by the avatar path.
                    HttpResponseMessage response = await httpClient.PostAsync(ApiConstants.API_URL + String.Format(SERVICE_ADDRESS), form).ConfigureAwait(false);

                    // The body is read whether or not the status is a success, so Content always
                    // carries the raw reply for the caller.
                    string result = await response.Content.ReadAsStringAsync();
                    ServiceResponse<string> user = new ServiceResponse<string>()
                    {
                        Content = result,
                        StatusCode = response.StatusCode
                    };
                    // Only a 2xx status parses the body into Value. Any other status leaves Value
                    // at its default and sets Error instead.
                    if (response.IsSuccessStatusCode)
                        user.SetValueFromJson(result);
                    else
                        user.Error = NetworkUtility.CreateApiException(response);
                    return user;

                }
            }
            catch (System.Net.WebException webException)
            {
                // Each of these handlers only logs. Control then falls through to the fallback
                // return, so callers never see the exception itself.
                LogMessage.Log(webException.Message);
            }
            catch (System.Net.Http.HttpRequestException httpRequestException)
            {
                LogMessage.Log(httpRequestException.Message);
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }

            // The fallback sets only Error. StatusCode and Content are left unset, so callers have
            // to check Error rather than the status to detect this case.
            return new ServiceResponse<string> { Error = new ApiException { Message = ConstantValue.ALERT_ERROR_NETWORK } };
        }
        #endregion

        #region UploadAnswerImage
        /// <summary>
        /// Same contract as UploadImage. No user name field is added to the form here.
        /// </summary>
        public async Task<ServiceResponse<string>> UploadAnswerImage(byte[] data)
        {
            try
            {
                var cookieContainer = new CookieContainer();
                System.Net.Http.HttpClientHandler handler = new System.Net.Http.HttpClientHandler()
                {
                    CookieContainer = cookieContainer
                };
                cookieContainer.Add(new Uri(ConstantValue.SERVER_HOST), new Cookie(ConstantValue.APP_COOKIE_NAME, Settings.ApplicationCookieSettings));

                using (HttpClient httpClient = new HttpClient(handler))
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(30);

                    // The form holds a single part: the file bytes under "Filedata".
                    MultipartFormDataContent form = new MultipartFormDataContent();
                    
                    Guid token = Guid.NewGuid();
                    string fileName = token.ToString() + ".jpg";
                    HttpContent content = new ByteArrayContent(data);
                    content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
                    content.Headers.ContentDisposition.Parameters.Add(new NameValueHeaderValue("name", "Filedata"));
                    content.Headers.ContentDisposition.Parameters.Add(new NameValueHeaderValue("filename", fileName)); 
                    form.Add(content);
                  

                    HttpResponseMessage response = await httpClient.PostAsync(ApiConstants.API_URL + String.Format(SERVICE_ADDRESS_ANSWERIMAGE_UPLOAD, Settings.UserNameSettings), form).ConfigureAwait(false);

                    string result = await response.Content.ReadAsStringAsync();
                    ServiceResponse<string> answer = new ServiceResponse<string>()
                    {
                        Content = result,
                        StatusCode = response.StatusCode
                    };
                    // The response is handled the same way as in UploadImage: a success parses
                    // Value from JSON, and a failure sets Error from the response.
                    if (response.IsSuccessStatusCode)
                        answer.SetValueFromJson(result);
                    else
                        answer.Error = NetworkUtility.CreateApiException(response);

                    return answer;
                }
            }
            catch (System.Net.WebException webException)
            {
                LogMessage.Log(webException.Message);
            }
            catch (System.Net.Http.HttpRequestException httpRequestException)
            {
                LogMessage.Log(httpRequestException.Message);
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }

            // The same network-error fallback is used as in UploadImage.
            return new ServiceResponse<string> { Error = new ApiException { Message = ConstantValue.ALERT_ERROR_NETWORK } };
        }
        #endregion

        #region Download the image from server through provided url 
        /// <summary>
        /// Fetch the image through provided url
        /// It must be the image url from server.
        /// </summary>
        /// <param name="url">avatar image url</param>
        /// <returns>Service response with converted byte[]</returns>
        public async Task<ServiceResponse<byte[]>> FetchImage(string url)
        {
            try
            {
                var cookieContainer = new CookieContainer();
                System.Net.Http.HttpClientHandler handler = new System.Net.Http.HttpClientHandler()
                {
                    CookieContainer = cookieContainer
                };
                // The cookie is only attached when url is on the SERVER_HOST host, which is why
                // the URL has to come from that server.
                cookieContainer.Add(new Uri(ConstantValue.SERVER_HOST), new Cookie(ConstantValue.APP_COOKIE_NAME, Settings.ApplicationCookieSettings));

                using (HttpClient httpClient = new HttpClient(handler))
                {
                    // No Timeout is set here, so HttpClient's default timeout applies. GetAsync
                    // buffers the whole body before it returns.
                    var result = await httpClient.GetAsync(url);
                    if (!result.IsSuccessStatusCode)
                    {
                        // On a failure status, the method returns the status code and the error
                        // without reading the body, and Value stays null.
                        return new ServiceResponse<byte[]> { StatusCode = result.StatusCode, Error = NetworkUtility.CreateApiException(result) };
                    }

                    using (MemoryStream memStream = new MemoryStream())
                    {
                        using (Stream stream = await result.Content.ReadAsStreamAsync())
                        {
                            // The stream is copied into memory, and ToArray then returns an array
                            // sized exactly to the bytes received. An empty body gives a
                            // zero-length array, not null.
                            await stream.CopyToAsync(memStream);
                        }
                       
                        ServiceResponse<byte[]> serviceResponse = new ServiceResponse<byte[]>()
                        {
                            Value = memStream.ToArray(),
                            StatusCode = result.StatusCode
                        };
                        return serviceResponse;

                    }
                }

            }
            catch (System.Net.WebException webException)
            {
                LogMessage.Log(webException.Message);
            }
            catch (System.Net.Http.HttpRequestException httpRequestException)
            {
                LogMessage.Log(httpRequestException.Message);
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }

            return new ServiceResponse<byte[]> { Error = new ApiException { Message = ConstantValue.ALERT_ERROR_NETWORK } };
        }
        #endregion


    }
}
