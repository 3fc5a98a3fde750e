/*
 * Calls a JSON REST service with OAuth bearer tokens taken from a separate token endpoint. Before
 * each data request except PostStream, IsTokenUsable logs in with the password grant when no token
 * is held, or refreshes the token once its locally computed expiry has passed. If the service
 * still answers 401, the request logs in again and is retried once. LoginToken and RefreshToken
 * store the result in token and copy the access token into the shared client's Authorization
 * header, and Init builds clients that start from the current token. Failures are reported through
 * LastRequestFaild and LastRequestError, and the method returns default or false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace FenteTia.Proxy
{
    /// <summary>
    /// Property names match the token endpoint's JSON fields exactly, so ReadFromJsonAsync fills
    /// them without mapping attributes. After reading, LoginToken and RefreshToken overwrite
    /// expires_at with the local clock plus expires_in.
    /// </summary>
    public class OpenIdToken
    {
        public string access_token { get; set; }
        public string scope { get; set; }
        public string refresh_token { get; set; }
        public int expires_in { get; set; }
        public DateTime expires_at { get; set; }
        public string error { get; set; }
        public string error_description { get; set; }
    }

    /// <summary>
    /// Holds no lock, so concurrent requests can each start their own login or refresh.
    /// </summary>
    public class TokenApi : IApi, IDisposable
    {

        /// <summary>
        /// Created lazily by the request methods through Init. LoginToken and RefreshToken update
        /// its Authorization header in place.
        /// </summary>
        public HttpClient client;
        public string BaseUrl { get; set; }
        public string TokenUrl { get; set; }
        /// <summary>
        /// Read by Init. False sends Connection: close on every request from clients built
        /// afterwards.
        /// </summary>
        public bool KeepAlive { get; set; } = true;
        public bool LastRequestFaild { get; set; }
        /// <summary>
        /// Not cleared when a request starts. It holds the last exception text or token failure
        /// message.
        /// </summary>
        public string LastRequestError { get; internal set; }
        public bool UseCompression { get; set; }
        public HttpMessageHandler MessageHandler { get; set; }
        /// <summary>
        /// Compared exactly with "POST". Any other value, such as "post" or "GET", makes LoginToken
        /// send the credentials as a GET query string.
        /// </summary>
        public string TokenMethod { get; set; } = "POST";

        /// <summary>
        /// Null until the first successful login; IsTokenUsable treats null as needing a login.
        /// </summary>
        public OpenIdToken token;

        private string _hardwareid;
        private TimeSpan _timeout;
        private string _username;
        private string _password;
        private string _tenantKey;

        /// <summary>
        /// Unlike Api, these setters do not touch any headers. The credentials are read only when
        /// this class calls LoginToken, from IsTokenUsable or after a 401.
        /// </summary>
        public string UserName
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
            }
        }
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        public string TenandKey
        {
            get
            {
                return _tenantKey;
            }
            set
            {
                _tenantKey = value;
            }
        }

        /// <summary>
        /// client.Timeout is copied from _timeout only in Init. PostData and PutData also cancel
        /// each attempt after the current value.
        /// </summary>
        public TimeSpan Timeout
        {
            get
            {
                return _timeout;
            }

            set
            {
                _timeout = value;
            }
        }
        /// <summary>
        /// TokenUrl is used as given, without the trailing-slash handling applied to BaseUrl. It
        /// must be absolute because the clients here have no BaseAddress.
        /// </summary>
        public TokenApi(string baseurl, string tokenUrl, string hardwareId, TimeSpan timeout)
        {
            BaseUrl = baseurl;
            TokenUrl = tokenUrl;
            if (!BaseUrl.EndsWith("/"))
            {
                BaseUrl += "/";
            }
            _timeout = timeout;
            _hardwareid = hardwareId;
            UserName = "";
            Password = "";

        }

        /// <summary>
        /// Both overloads forward to PostData&lt;T,R&gt;. The CallerMemberName default is resolved
        /// here, so the path is the name of this method's caller.
        /// </summary>
        public async Task<R> PostDictionary<R>(Dictionary<string, object> values, [CallerMemberName] string apiurl = "")
        {
            return await PostData<Dictionary<string, object>, R>(values, false, apiurl);
        }
        public async Task<R> PostDictionary<R>(Dictionary<string, object> values, bool compressData, [CallerMemberName] string apiurl = "")
        {
            return await PostData<Dictionary<string, object>, R>(values, compressData, apiurl);
        }

        /// <summary>
        /// Creates the client if needed, makes sure a fresh token exists, then sends. A 401 on the
        /// first attempt triggers a new login and one more attempt; any other failure status throws
        /// from EnsureSuccessStatusCode into the catch. Bodies are serialized with default
        /// JsonSerializer options.
        /// </summary>
        public async Task<R> PostData<T, R>(T data, bool compressData = false, [CallerMemberName] string apiurl = "")
        {
            try
            {
                LastRequestFaild = false;
                if (apiurl.EndsWith("Async"))
                {
                    apiurl = apiurl.Remove(apiurl.Length - 5);
                }
                if (client == null)
                {
                    client = Init();
                }


                // A failed login or refresh ends the call with default before anything is sent.
                // LastRequestError then holds the token error when one was recorded, and
                // LastRequestFaild stays false.
                if (!await IsTokenUsable())
                {
                    return default;
                }

                _ = DateTime.Now;
                bool retring = false;
                HttpResponseMessage response;

                // Runs at most twice. retring is set before the second pass, so the second
                // response goes through EnsureSuccessStatusCode whatever its status.
                while (true)
                {
                    using CancellationTokenSource cs = new(Timeout);
                    // The body is rebuilt on every pass because StreamContent that has been sent
                    // is consumed. Each pass also gets a full Timeout from its own
                    // CancellationTokenSource.
                    if (compressData == false)
                    {
                        response = await client.PostAsJsonAsync(BaseUrl + apiurl, data, cs.Token);
                    }
                    else
                    {
                        byte[] jsonBytes = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(data);
                        var stream = new MemoryStream();
                        using (var gzip = new GZipStream(stream, CompressionMode.Compress, true))
                        {
                            gzip.Write(jsonBytes, 0, jsonBytes.Length);
                        }

                        stream.Position = 0;
                        var content = new StreamContent(stream);
                        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                        content.Headers.ContentEncoding.Add("gzip");
                        response = await client.PostAsync(BaseUrl + apiurl, content, cs.Token);
                    }

                    if (retring == true || response?.StatusCode != HttpStatusCode.Unauthorized)
                    {
                        response.EnsureSuccessStatusCode();
                        break;
                    }
                    else
                    {
                        retring = true;
                        // The login result is discarded; if the login fails, the retry goes out
                        // with the old Authorization header and its status decides the outcome.
                        // LoginToken uses its own client, so this.client only receives the new
                        // header.
                        _ = await LoginToken(UserName, Password);
                    }
                }
                return await response.Content.ReadFromJsonAsync<R>();


            }
            catch (HttpRequestException e)
            {
                LastRequestError = $"POST req exception :{e.Message}  \r\n  {e.InnerException}";
                LastRequestFaild = true;
                return default;
            }
            catch (Exception exe)
            {
                LastRequestError = $"POST exception :{exe.Message}  \r\n  {exe.InnerException}";
                LastRequestFaild = true;
                return default;
            }

        }

        /// <summary>
        /// Follows the same token check, single 401 retry and gzip handling as PostData, but sends
        /// PUT requests.
        /// </summary>
        public async Task<R> PutData<T, R>(T data, bool compressData = false, [CallerMemberName] string apiurl = "")
        {
            try
            {
                LastRequestFaild = false;
                if (apiurl.EndsWith("Async"))
                {
                    apiurl = apiurl.Remove(apiurl.Length - 5);
                }
                if (client == null)
                {
                    client = Init();
                }


                if (!await IsTokenUsable())
                {
                    return default;
                }

                _ = DateTime.Now;
                bool retring = false;
                HttpResponseMessage response;

                while (true)
                {
                    using CancellationTokenSource cs = new(Timeout);
                    if (compressData == false)
                    {
                        response = await client.PutAsJsonAsync(BaseUrl + apiurl, data, cs.Token);
                    }
                    else
                    {
                        byte[] jsonBytes = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(data);
                        var stream = new MemoryStream();
                        using (var gzip = new GZipStream(stream, CompressionMode.Compress, true))
                        {
                            gzip.Write(jsonBytes, 0, jsonBytes.Length);
                        }

                        stream.Position = 0;
                        var content = new StreamContent(stream);
                        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                        content.Headers.ContentEncoding.Add("gzip");
                        response = await client.PutAsync(BaseUrl + apiurl, content, cs.Token);
                    }

                    if (retring == true || response?.StatusCode != HttpStatusCode.Unauthorized)
                    {
                        response.EnsureSuccessStatusCode();
                        break;
                    }
                    else
                    {
                        retring = true;
                        _ = await LoginToken(UserName, Password);
                    }
                }
                return await response.Content.ReadFromJsonAsync<R>();


            }
            catch (HttpRequestException e)
            {
                LastRequestError = $"POST req exception :{e.Message}  \r\n  {e.InnerException}";
                LastRequestFaild = true;
                return default;
            }
            catch (Exception exe)
            {
                LastRequestError = $"POST exception :{exe.Message}  \r\n  {exe.InnerException}";
                LastRequestFaild = true;
                return default;
            }

        }

        /// <summary>
        /// Parameters are appended as unencoded path segments, so "orders" with "5" gives
        /// "orders/5". GET attempts have no per-call cancellation, so only client.Timeout limits
        /// them.
        /// </summary>
        public async Task<T> GetData<T>(string apiurl = "", params string[] parameters)
        {
            try
            {
                LastRequestFaild = false;
                if (client == null)
                {
                    client = Init();
                }

                if (!await IsTokenUsable())
                {
                    return default;
                }
                string cUrl = BaseUrl + apiurl;
                if (parameters?.Length > 0)
                {
                    cUrl = cUrl + "/" + string.Join("/", parameters);
                }


                bool retring = false;

                HttpResponseMessage response;

                while (true)
                {
                    response = await client.GetAsync(cUrl);

                    if (retring == true || response?.StatusCode != HttpStatusCode.Unauthorized)
                    {
                        response.EnsureSuccessStatusCode();
                        break;
                    }
                    else
                    {
                        retring = true;
                        _ = await LoginToken(UserName, Password);
                    }
                }
                return await response.Content.ReadFromJsonAsync<T>();


            }
            catch (Exception e)
            {
                LastRequestError = $"GET exception :{e.Message}  \r\n  {e.InnerException}";
                LastRequestFaild = true;
                return default;
            }
        }

        /// <summary>
        /// Query parameters are URL-encoded and joined with "&amp;". If apiurl ends in "&amp;",
        /// they are appended as is. Otherwise trailing "?" is trimmed and the parameters are
        /// appended after a "?" (for example "list?" plus {a=1} gives "list?a=1", and
        /// "list?b=2&amp;" plus {a=1} gives "list?b=2&amp;a=1").
        /// </summary>
        public async Task<T> GetData<T>(string apiurl, Dictionary<string, string> parameters)
        {
            try
            {
                LastRequestFaild = false;
                if (client == null)
                {
                    client = Init();
                }

                if (!await IsTokenUsable())
                {
                    return default;
                }

                string url = BaseUrl + apiurl.Trim();
                // With a null or empty dictionary, the URL is BaseUrl plus the trimmed apiurl,
                // with any "?" left as written.
                if (parameters?.Count > 0)
                {
                    if (apiurl.EndsWith("&"))
                    {
                        url += DictionaryToParams(parameters);
                    }
                    else
                    {
                        url = url.Trim('?') + "?" + DictionaryToParams(parameters);
                    }
                }

                bool retring = false;

                HttpResponseMessage response;

                while (true)
                {
                    response = await client.GetAsync(url);

                    if (retring == true || response?.StatusCode != HttpStatusCode.Unauthorized)
                    {
                        response.EnsureSuccessStatusCode();
                        break;
                    }
                    else
                    {
                        retring = true;
                        _ = await LoginToken(UserName, Password);
                    }
                }
                return await response.Content.ReadFromJsonAsync<T>();


            }
            catch (Exception e)
            {
                LastRequestError = $"GET exception :{e.Message}  \r\n  {e.InnerException}";
                LastRequestFaild = true;
                return default;
            }
        }

        /// <summary>
        /// The URL always gets "/" before the joined parameters, so "orders" with none becomes
        /// "orders/". Any failure status on the final attempt throws and returns false, so reaching
        /// the return means success and it returns true there.
        /// </summary>
        public async Task<bool> DeleteData(string apiurl = "", params string[] parameters)
        {
            try
            {
                LastRequestFaild = false;
                if (client == null)
                {
                    client = Init();
                }


                if (!await IsTokenUsable())
                {
                    return false;
                }


                bool retring = false;

                HttpResponseMessage response;

                while (true)
                {
                    response = await client.DeleteAsync(BaseUrl + apiurl + "/" + string.Join("/", parameters));


                    if (retring == true || response?.StatusCode != HttpStatusCode.Unauthorized)
                    {
                        response.EnsureSuccessStatusCode();
                        break;
                    }
                    else
                    {
                        retring = true;
                        _ = await LoginToken(UserName, Password);
                    }

                };
                return response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                LastRequestError = $"DELETE exception :{e.Message}  \r\n  {e.InnerException}";
                LastRequestFaild = true;
                return false;
            }
        }

        /// <summary>
        /// Skips IsTokenUsable and the 401 retry and uses whatever Authorization header the client
        /// already carries, which is none when no token exists yet. The stream is read with a
        /// 10000-byte buffer and posted to BaseUrl + path + "/" + filename.
        /// </summary>
        public async Task PostStream(string filename, Stream fileContent, [CallerMemberName] string apiurl = "")
        {
            try
            {
                LastRequestFaild = false;
                if (apiurl.EndsWith("Async"))
                {
                    apiurl = apiurl.Remove(apiurl.Length - 5);
                }
                if (client == null)
                {
                    client = Init();
                }


                StreamContent sc = new(fileContent, 10000);

                var response = await client.PostAsync(BaseUrl + apiurl + "/" + filename, sc);
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException e)
            {
                LastRequestError = $"exception :{e.Message}  \r\n  {e.InnerException}";
                LastRequestFaild = true;
            }
            catch (Exception e)
            {
                LastRequestError = $"exception :{e.Message}  \r\n  {e.InnerException}";
                LastRequestFaild = true;
            }
        }

        /// <summary>
        /// Example: a login that returns expires_in 300 sets expires_at to 300 seconds after
        /// DateTime.Now, and the first call after that refreshes instead of reusing the token. A
        /// failed refresh returns false without falling back to a password login, and exceptions
        /// from either call become false.
        /// </summary>
        private async Task<bool> IsTokenUsable()
        {
            try
            {
                if (token == null)
                {
                    return await LoginToken(UserName, Password);
                }
                else
                {
                    if (DateTime.Now > token.expires_at)
                    {
                        return await RefreshToken(client);
                    }
                    else
                    {
                        return true;
                    }
                }

            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Requires a non-null token because it reads token.refresh_token; IsTokenUsable calls it
        /// only in that case. Only a 200 response counts as success. When the server omits a new
        /// refresh token, the previous one is kept so later refreshes still work. Exceptions are
        /// not caught here, and the Bearer header goes on the client passed in.
        /// </summary>
        public virtual async Task<bool> RefreshToken(HttpClient client)
        {
            var tokenparams = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "client_id", "console" },
                { "refresh_token", token.refresh_token }
            });


            var response = await client.PostAsync(TokenUrl, tokenparams);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var tempToken = await response.Content.ReadFromJsonAsync<OpenIdToken>();
                tempToken.expires_at = DateTime.Now.AddSeconds(tempToken.expires_in);
                if (tempToken.refresh_token == null)
                {
                    tempToken.refresh_token = token.refresh_token;
                }
                token = tempToken;

                if (client != null)
                {
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", tempToken.access_token);
                }

                return true;
            }
            else
            {
                LastRequestError = $"Refresh token faild ({response.StatusCode})";
                return false;
            }
        }
        /// <summary>
        /// Sends the password grant with a temporary client that is disposed when the call ends.
        /// Only a 200 response is accepted; the token is then stored, and its Bearer header is
        /// copied to this.client when that exists. Exceptions, including an unreadable body, return
        /// false with the message in LastRequestError.
        /// </summary>
        public virtual async Task<bool> LoginToken(string username, string password)
        {
            try
            {
                // Init passes disposeHandler false for a supplied MessageHandler, so disposing
                // this temporary client leaves that handler usable by this.client.
                using var client = Init();


                var tokenparams = GetTokenRequestParams(username, password);
                var requestContent = new FormUrlEncodedContent(tokenparams);

                HttpResponseMessage response;

                if (TokenMethod == "POST")
                {
                    response = await client.PostAsync(TokenUrl, requestContent);
                }
                else
                {
                    // For any other TokenMethod, the same fields are URL-encoded by
                    // DictionaryToParams into the query string; a username "a b" appears as
                    // username=a+b.
                    response = await client.GetAsync(TokenUrl + "?" + DictionaryToParams(tokenparams));
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    token = await response.Content.ReadFromJsonAsync<OpenIdToken>();
                    token.expires_at = DateTime.Now.AddSeconds(token.expires_in);

                    if (this.client != null)
                    {
                        this.client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token.access_token);
                    }

                    return true;
                }
                else
                {
                    LastRequestError = $"Token faild ({response.StatusCode})";
                    return false;
                }
            }
            catch (Exception ex)
            {
                LastRequestError = "Token faild " + ex.Message + " ";
                return false;
            }
        }

        /// <summary>
        /// Protected and virtual so a subclass can change the grant fields. The dictionary feeds
        /// both the POST form body and the GET query string.
        /// </summary>
        protected virtual Dictionary<string, string> GetTokenRequestParams(string username, string password)
        {
            return new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", username },
                { "password", password },
                { "client_id", "console" },
                { "scope", "offline_access" }
            };
        }

        /// <summary>
        /// Returns a new client on each call, and the caller owns it: request methods keep it in
        /// this.client, while LoginToken disposes its own. UseCompression takes precedence over
        /// MessageHandler and accepts only gzip. A token already held is copied in, so the new
        /// client is authorized from the start.
        /// </summary>
        public virtual HttpClient Init()
        {
            HttpClient _client;

            if (UseCompression)
            {
                var handler = new HttpClientHandler
                {
                    AutomaticDecompression = DecompressionMethods.GZip
                };
                _client = new HttpClient(handler);
                _client.DefaultRequestHeaders.AcceptEncoding.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("gzip"));
            }
            else if (MessageHandler != null)
            {
                _client = new HttpClient(MessageHandler, false);
            }
            else
            {
                _client = new HttpClient();
            }

            _client.DefaultRequestHeaders.ConnectionClose = !KeepAlive;
            _client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            if (token != null)
            {
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token.access_token);
            }
            _client.Timeout = _timeout;
            _client.MaxResponseContentBufferSize = int.MaxValue;
            return _client;
        }

        /// <summary>
        /// Keys and values are URL-encoded and joined with "&amp;" in dictionary order, so {"a":"1
        /// 2","b":"x&amp;y"} gives "a=1+2&amp;b=x%26y". An empty dictionary gives an empty string.
        /// </summary>
        private string DictionaryToParams(Dictionary<string, string> parameters)
        {
            var sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kvp in parameters)
            {
                if (sb.Length > 0)
                {
                    sb.Append("&");
                }

                sb.AppendFormat("{0}={1}", HttpUtility.UrlEncode(kvp.Key), HttpUtility.UrlEncode(kvp.Value));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Disposes only this.client. A supplied MessageHandler is not disposed with it because
        /// Init passes disposeHandler false.
        /// </summary>
        public void Dispose()
        {
            client?.Dispose();
        }
    }
}
