/*
 * REST client for the service whose base URL is held in Settings.SeldaNixApiUrl. The public Get,
 * GetStream, Post, PUT and Delete methods each go through one private helper per HTTP verb. That
 * helper builds an HttpWebRequest with a JSON content type, a fixed timeout and the default
 * network credentials for the proxy, then returns the raw response. The public methods read the
 * whole body as text and either return it or deserialize it with Utility, while request objects
 * are serialized and sent as UTF-8. WebExceptions, which HttpWebRequest raises for error statuses
 * and timeouts, reach the caller everywhere except GetAppToken.
 */
using System;
using System.IO;
using System.Net;
using Infrastructure.Model;
using Utils;


namespace Infrastructure
{
    /// <summary>
    /// Rest Api client used to communicate with the SeldaNix server
    /// </summary>
    public partial class SecurePerimeterRestApi : IServerHandler
    {
        /// <summary>
        /// In milliseconds, as HttpWebRequest.Timeout expects, so 10000 means 10 seconds per
        /// request.
        /// </summary>
        private static readonly int HTTP_TIMEOUT = 10000;
        private static readonly string CONTENT_TYPE = "application/json; charset=utf-8";
        private static ICustomLogger Logger = NLogLogger.CreateLoggerInstance();

        /// <summary>
        /// Read on every request, so a change to the setting applies to the next call. The base URL
        /// and the resource path are joined with no separator added.
        /// </summary>
        private static string ApiUrl
        {
            get
            {
                return Settings.SeldaNixApiUrl;
            }
        }
        private HttpWebResponse ResponseGet(string resourcePath, CookieCollection cookieCollection)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ApiUrl + resourcePath);
                request.Method = "GET";
                request.ContentType = CONTENT_TYPE;
                request.Timeout = HTTP_TIMEOUT;
                request.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException webEx)
            {
                throw webEx;
            }
        }
        private HttpWebResponse ResponsePost(string path, byte[] body)
        {
            try
            {
                WebRequest webrequest = (HttpWebRequest)WebRequest.Create(ApiUrl + path);
                webrequest.Method = "POST";
                webrequest.ContentType = CONTENT_TYPE;
                webrequest.Timeout = HTTP_TIMEOUT;
                webrequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

                // A null body sends a POST with no content. ContentLength is set before the
                // request stream is opened, because HttpWebRequest rejects setting it afterwards.
                if (body != null)
                {
                    webrequest.ContentLength = body.Length;
                    using (var st = webrequest.GetRequestStream())
                    {
                        st.Write(body, 0, body.Length);
                    }
                }

                return (HttpWebResponse)webrequest.GetResponse();
            }
            catch (WebException webEx)
            {
                throw webEx;
            }
        }
        private HttpWebResponse ResponsePut(string path, byte[] body)
        {
            try
            {
                WebRequest webrequest = (HttpWebRequest)WebRequest.Create(ApiUrl + path);
                webrequest.Method = "PUT";
                webrequest.ContentType = CONTENT_TYPE;
                webrequest.Timeout = HTTP_TIMEOUT;
                webrequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

                if (body != null)
                {
                    webrequest.ContentLength = body.Length;
                    using (var st = webrequest.GetRequestStream())
                    {
                        st.Write(body, 0, body.Length);
                    }
                }

                return (HttpWebResponse)webrequest.GetResponse();
            }
            catch (WebException webEx)
            {
                throw webEx;
            }
        }
        private HttpWebResponse ResponseDelete(string resourcePath)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ApiUrl + resourcePath);
                request.Method = "DELETE";
                request.ContentType = CONTENT_TYPE;
                request.Timeout = HTTP_TIMEOUT;
                request.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException webEx)
            {
                throw webEx;
            }
        }

        /// <summary>
        /// Deserializes the whole body as T and stamps the HTTP status onto the result. GetResponse
        /// throws for error statuses, so only non-error codes are stored here.
        /// </summary>
        private T Get<T>(string resourcePath, CookieCollection cookieCollection) where T : IServerResponse
        {
            Logger.Info("executing GET call and fetching response");
            using (var webresponse = ResponseGet(resourcePath, cookieCollection))
            {
                var responseValue = new StreamReader(webresponse.GetResponseStream()).ReadToEnd();
                var resultData = Utility.Deserialize<T>(responseValue);
                resultData.StatusCode = (int)webresponse.StatusCode;
                return resultData;
            }
        }

        /// <summary>
        /// Non-generic form that deserializes into IServerResponse itself.
        /// </summary>
        public IServerResponse Get(string resourcePath)
        {
            return Get<IServerResponse>(resourcePath, null);
        }

        public T Get<T>(string resourcePath) where T : IServerResponse
        {
            return Get<T>(resourcePath, null);
        }

        /// <summary>
        /// Same GET as above, but without deserializing: returns the body text.
        /// </summary>
        public string GetStream(string resourcePath)
        {
            using (var webresponse = ResponseGet(resourcePath, null))
            {
                return new StreamReader(webresponse.GetResponseStream()).ReadToEnd();
            }
        }

        /// <summary>
        /// Posts a client-credentials request to url, which is resolved against ApiUrl like every
        /// path here, and returns the access_token from the reply. Any failure, in HTTP or in
        /// parsing, is logged at Info level and yields null.
        /// </summary>
        public string GetAppToken(string url)
        {
            try
            {
                AppAccessTokenRequest appAccessTokenrequest = new AppAccessTokenRequest();
                appAccessTokenrequest.ClientId = "YOUR_CLIENT_ID";
                appAccessTokenrequest.ClientSecret = "YOUR_CLIENT_SECRET";

                var jsonResponse = Post<AppAccessTokenRequest>(url, appAccessTokenrequest);
                if (jsonResponse != null)
                {
                    var tokenResponse = Utility.Deserialize<AppAccessTokenResponse>(jsonResponse);
                    return tokenResponse.AccessToken;
                }

            }
            catch (System.Exception ex)
            {
                Logger.Info(string.Format("Get App Token Exception => {0}", ex.StackTrace) + ex);
            }
            return null;
        }

        /// <summary>
        /// Passing body, of type R, binds to the Post&lt;R&gt; overload, which serializes it before
        /// sending.
        /// </summary>
        public string Post<T, R>(string resourcePath, R body)

        {
            return Post(resourcePath, body);
        }

        /// <summary>
        /// A null request sends an empty POST. Otherwise the object is serialized, and the log
        /// records only that a body was prepared, not its content.
        /// </summary>
        public string Post<R>(string resourcePath, R request) 
        {
            byte[] body = null;
            if (request != null)
            {
                string requestValue = Utility.Serialize(request);
                Logger.Info("Request Body for POST call is prepared");
                // Encoded as UTF-8, the charset that the Content-Type header declares.
                body = System.Text.Encoding.UTF8.GetBytes(requestValue);
            }
            return Post(resourcePath, body);
        }

        /// <summary>
        /// Sends raw bytes and returns the response body as a string.
        /// </summary>
        public string Post(string resourcePath, byte[] requestBytes)
        {
            Logger.Info("executing POST call and fetching response");
            using (var webresponse = ResponsePost(resourcePath, requestBytes))
            {
                return new StreamReader(webresponse.GetResponseStream()).ReadToEnd();
            }
        }

        /// <summary>
        /// Serializes the request the same way as Post&lt;R&gt;, but also logs the full serialized
        /// body.
        /// </summary>
        public string PUT<T>(string path, T request)
        {
            Logger.Info("executing PUT call and fetching response");
            byte[] body = null;
            if (request != null)
            {
                string requestValue = Utility.Serialize(request);
                Logger.Info("Request Body for PUT call is " + requestValue);
                body = System.Text.Encoding.UTF8.GetBytes(requestValue);
            }
            using (var webresponse = ResponsePut(path, body))
            {
                return new StreamReader(webresponse.GetResponseStream()).ReadToEnd();
            }
        }
        /// <summary>
        /// Returns the response body text, which may be empty.
        /// </summary>
        public string Delete(string resourcePath)
        {
            Logger.Info("executing DELETE call and fetching response");
            using (var webresponse = ResponseDelete( resourcePath))
            {
                return new StreamReader(webresponse.GetResponseStream()).ReadToEnd();
            }
        }

        /// <summary>
        /// Delegates to TryExecute with the retry action and the attempt limit. If it reports an
        /// exception, that exception is thrown here; otherwise its result is returned.
        /// </summary>
        public static T Execute<T, TException>(Func<T> func, Action retryMethod, int maxAttempts) where TException : Exception
        {
            T result;
            Exception exception;
            TryExecute<T, TException>(func, retryMethod, maxAttempts, out result, out exception);
            if (exception != null)
            {
                throw exception;
            }
            return result;
        }

        /// <summary>
        /// Same as above, for actions that return no result.
        /// </summary>
        public static void Execute<TException>(Action func, Action retryMethod, int maxAttempts) where TException : Exception
        {
            Exception exception;
            TryExecute<TException>(func, retryMethod, maxAttempts, out exception);
            if (exception != null)
            {
                throw exception;
            }
        }
    }
}
