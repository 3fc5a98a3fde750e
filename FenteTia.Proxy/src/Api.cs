/*
 * Wraps one HttpClient for a JSON REST service and builds each request URL from BaseUrl plus a
 * path. For most calls that path defaults to the calling method's name with any "Async" suffix
 * removed. Init creates the client lazily on the first request and then calls AddHeaders. Every
 * credential setter calls AddHeaders again, so the client's default headers follow UserName,
 * Password, StationId, Token, TenandKey, AppName and Langage. The PostData overloads, and
 * PostDictionary through them, go through semaphoreLock so that one runs at a time. Failures are
 * reported through LastRequestFaild, LastRequestError and LastRequestErrorCode rather than thrown,
 * except in PostDataOrThrow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace FenteTia.Proxy
{
    public class Api : IDisposable, IApi
    {
        /// <summary>
        /// Null until Init runs. Every request method calls Init while it is still null, and
        /// AddHeaders does nothing until then.
        /// </summary>
        public HttpClient client;
        public string BaseUrl { get; set; }
        /// <summary>
        /// Reset to false when a request starts and set to true when an exception is caught;
        /// PostStream also sets it on a non-success status. Elsewhere a non-success HTTP status
        /// shows only in LastRequestErrorCode.
        /// </summary>
        public bool LastRequestFaild { get; set; }
        /// <summary>
        /// Not cleared when a request starts, so it can still hold the message from an earlier
        /// failure.
        /// </summary>
        public string LastRequestError { get; set; }

        /// <summary>
        /// Reset to 0 when a request starts and set to the status code of a non-success response.
        /// It stays 0 when the request throws before a response arrives.
        /// </summary>
        public int LastRequestErrorCode { get; set; }
        /// <summary>
        /// Read only by Init, so it must be set before the first request. When true it takes
        /// precedence over MessageHandler.
        /// </summary>
        public bool UseCompression { get; set; }
        /// <summary>
        /// Used by Init only when UseCompression is false; the client built from it also disposes
        /// it.
        /// </summary>
        public HttpMessageHandler MessageHandler { get; set; }
        /// <summary>
        /// When null, AddHeaders chooses headerVersion 1 or 2 depending on whether a station id is
        /// set. When set, its value is sent as is, always together with a stationId header.
        /// </summary>
        public byte? HeaderVersion { get; set; }

        /// <summary>
        /// Sent as the huid header and added as the third colon-separated part of the Basic
        /// credentials.
        /// </summary>
        private string _hardwareid;
        private TimeSpan _timeout;
        private string _username;
        private string _password;
        private string _stationId;
        private string _language;
        private string _tenantKey;
        private string _token;
        private string _appName;

        /// <summary>
        /// Each setter in this group stores the value and then rebuilds the default headers through
        /// AddHeaders, so the change applies to the next request once the client exists; before
        /// Init the value is only stored.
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
                AddHeaders();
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
                AddHeaders();
            }
        }
        public string StationId
        {
            get
            {
                return _stationId;
            }
            set
            {
                _stationId = value;
                AddHeaders();
            }
        }
        public string Langage
        {
            get
            {
                return _language;
            }
            set
            {
                _language = value;
                AddHeaders();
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
                AddHeaders();
            }
        }
        public string Token
        {
            get
            {
                return _token;
            }
            set
            {
                _token = value;
                AddHeaders();
            }
        }
        public string AppName
        {
            get
            {
                return _appName;
            }
            set
            {
                _appName = value;
                AddHeaders();
            }
        }

        /// <summary>
        /// Unlike the credential setters, this one does not touch the client. client.Timeout is
        /// copied from _timeout only in Init, while the per-request CancellationTokenSource in the
        /// POST methods reads the current value.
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
        readonly JsonSerializerOptions serialzerOptions = new()
        {
            
            Encoder = JavaScriptEncoder.Create(UnicodeRanges.BasicLatin, UnicodeRanges.GreekandCoptic)

        };
        /// <summary>
        /// Lets one PostData call run at a time. A caller waits at most 4000 ms; if the wait times
        /// out, the request is dropped without setting LastRequestFaild or LastRequestError.
        /// </summary>
        SemaphoreSlim semaphoreLock = new SemaphoreSlim(1, 1);

        public Api(string baseurl, string hardwareId, string applicationName, TimeSpan timeout)
        {
            BaseUrl = baseurl;
            if (!BaseUrl.EndsWith("/"))
            {
                BaseUrl += "/";
            }
            _timeout = timeout;
            _hardwareid = hardwareId;
            _appName = applicationName;
            UserName = "";
            Password = "";
            _language = "el-GR";

         
        }

        private void AddHeaders()
        {
            if (client == null)
            {
                return;
            }
            if (HeaderVersion is null or 1) ///backwards compatibility
            {
                _password = _stationId;
            }
            // A non-empty Token replaces Basic authentication with a Bearer header. Clearing Token
            // switches back to Basic on the next AddHeaders call.
            if (!string.IsNullOrEmpty(Token))
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Token);
            }
            else
            {
                // Basic credentials are user, password and hardware id joined by colons: "a", "b"
                // and "h" give "a:b:h", which is sent as base64 "YTpiOmg=".
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{UserName}:{Password}:{_hardwareid}")));
            }
            // Only a non-empty key replaces the ApiKey header; an empty TenandKey leaves any
            // earlier ApiKey header in place.
            if (!string.IsNullOrEmpty(TenandKey))
            {
                client.DefaultRequestHeaders.Remove("ApiKey");
                client.DefaultRequestHeaders.Add("ApiKey", TenandKey);
            }
            // Each custom header is removed before it is added because DefaultRequestHeaders.Add
            // appends a value instead of replacing it, and AddHeaders runs on every property
            // change.
            client.DefaultRequestHeaders.Remove("AppId");
            client.DefaultRequestHeaders.Add("AppId", _appName);
            client.DefaultRequestHeaders.Remove("huid");
            client.DefaultRequestHeaders.Add("huid", _hardwareid);

            client.DefaultRequestHeaders.Remove("headerVersion");
            client.DefaultRequestHeaders.Remove("stationId");
            // With no explicit HeaderVersion, a set station id selects version 2 with a stationId
            // header; otherwise version 1 is sent with no stationId header.
            if (HeaderVersion == null)
            {
                if (!string.IsNullOrEmpty(_stationId))
                {
                    client.DefaultRequestHeaders.Add("headerVersion", "2");
                    client.DefaultRequestHeaders.Add("stationId", StationId);
                }
                else
                {
                    client.DefaultRequestHeaders.Add("headerVersion", "1");
                }
            }
            else
            {
                client.DefaultRequestHeaders.Add("stationId", StationId);
                client.DefaultRequestHeaders.Add("headerVersion", HeaderVersion.ToString());
            }

            // Cleared first so that only the current _language is sent, which is "el-GR" unless
            // Langage was set.
            client.DefaultRequestHeaders.AcceptLanguage.Clear();
            client.DefaultRequestHeaders.AcceptLanguage.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue(_language));
        }


        /// <summary>
        /// Both overloads forward to PostData&lt;T,R&gt;. The CallerMemberName default is resolved
        /// here, so the path is the name of this method's caller, not PostDictionary.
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
        /// Fire-and-forget POST. The response body is ignored, and every exception, including
        /// cancellation on timeout, is caught into LastRequestError.
        /// </summary>
        public async Task PostData<T>(T data, bool compressData = false, [CallerMemberName] string apiurl = "")
        {
            if (await semaphoreLock.WaitAsync(4000) == false)
            {
                return;
            }
            try
            {
                apiurl = await PostDataOrThrow<T>(data, compressData, apiurl);
            }
            catch (HttpRequestException e)
            {
                LastRequestError = e.Message;
                LastRequestFaild = true;
            }
            catch (Exception exe)
            {
                LastRequestError = exe.Message;
                LastRequestFaild = true;
            }
            finally
            {
                // Release runs only after a successful WaitAsync, because the early return on a
                // lock timeout happens before the try.
                semaphoreLock.Release();
            }

        }

        /// <summary>
        /// Does the work of PostData without semaphoreLock and without catching, so exceptions
        /// reach the caller. A non-success status only fills LastRequestErrorCode and
        /// LastRequestError. Returns the path actually used, after "Async" removal.
        /// </summary>
        public async Task<string> PostDataOrThrow<T>(T data, bool compressData, string apiurl)
        {

            LastRequestFaild = false;
            LastRequestErrorCode = 0;
            // A path of "SaveOrderAsync" becomes "SaveOrder" because the last five characters,
            // "Async", are cut.
            if (apiurl.EndsWith("Async"))
            {
                apiurl = apiurl.Remove(apiurl.Length - 5);
            }
            if (client == null)
            {
                Init();
            }

            _ = DateTime.Now;

            using CancellationTokenSource cs = new(Timeout);
            HttpResponseMessage response;
            // The token source cancels after the current Timeout, on top of the client.Timeout set
            // in Init, so whichever is shorter ends the request.
            if (!compressData)
            {
                response = await client.PostAsJsonAsync(BaseUrl + apiurl, data, serialzerOptions, cs.Token);
            }
            else
            {

                byte[] jsonBytes = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(data, serialzerOptions);
                var stream = new MemoryStream();
                // leaveOpen is true so the MemoryStream survives when the GZipStream is disposed.
                // Disposing it writes the final gzip block, and Position is then rewound so
                // StreamContent sends from the start.
                using (var gzip = new GZipStream(stream, CompressionMode.Compress, true))
                {
                    gzip.Write(jsonBytes, 0, jsonBytes.Length);
                }

                stream.Position = 0;
                var content = new StreamContent(stream);
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                // The content type stays application/json, and Content-Encoding gzip marks the
                // body as compressed.
                content.Headers.ContentEncoding.Add("gzip");
                response = await client.PostAsync(BaseUrl + apiurl, content, cs.Token);
            }
            if (!response.IsSuccessStatusCode)
            {
                LastRequestErrorCode = (int)response.StatusCode;
                LastRequestError = response.ReasonPhrase;
            }


            return apiurl;
        }
        /// <summary>
        /// Same request steps as PostDataOrThrow, but run under semaphoreLock, and the response
        /// body is read as R. Returns default after a lock timeout or any exception.
        /// </summary>
        public async Task<R> PostData<T, R>(T data, bool compressData = false, [CallerMemberName] string apiurl = "")
        {
            if (await semaphoreLock.WaitAsync(4000) == false)
            {
                return default;
            }
            try
            {

                LastRequestFaild = false;
                LastRequestErrorCode = 0;
                if (apiurl.EndsWith("Async"))
                {
                    apiurl = apiurl.Remove(apiurl.Length - 5);
                }
                if (client == null)
                {
                    Init();
                }

                _ = DateTime.Now;

                using CancellationTokenSource cs = new(Timeout);
                HttpResponseMessage response;
                if (!compressData)
                {
                    response = await client.PostAsJsonAsync(BaseUrl + apiurl, data, serialzerOptions, cs.Token);
                }
                else
                {

                    byte[] jsonBytes = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(data, serialzerOptions);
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
                if (!response.IsSuccessStatusCode)
                {
                    LastRequestErrorCode = (int)response.StatusCode;
                    LastRequestError = response.ReasonPhrase;
                }


                // The body is parsed even for a non-success status, so an error response with a
                // JSON body can deserialize into R. A non-JSON body throws, which ends in the
                // catch below and returns default.
                return await response.Content.ReadFromJsonAsync<R>();

            }
            catch (HttpRequestException e)
            {
                LastRequestError = e.Message;
                LastRequestFaild = true;
                return default;
            }
            catch (Exception exe)
            {
                LastRequestError = exe.Message;
                LastRequestFaild = true;
                return default;
            }
            finally
            {
                semaphoreLock.Release();
            }

        }


        /// <summary>
        /// Parameters become extra unencoded path segments: apiurl "items" with "5" and "a"
        /// requests BaseUrl + "items/5/a". This method does not take semaphoreLock, and apiurl is
        /// used as given, with no CallerMemberName default and no "Async" removal.
        /// </summary>
        public async Task<T> GetData<T>(string apiurl = "", params string[] parameters)
        {
            try
            {
                LastRequestFaild = false;
                LastRequestErrorCode = 0;
                if (client == null)
                {
                    Init();
                }
                string cUrl = BaseUrl + apiurl;
                if (parameters?.Length > 0)
                {
                    cUrl = cUrl + "/" + string.Join("/", parameters);
                }

                using CancellationTokenSource cs = new(Timeout);
                var d = await client.GetAsync(cUrl, cs.Token);
                if (!d.IsSuccessStatusCode)
                {
                    LastRequestErrorCode = (int)d.StatusCode;
                    LastRequestError = d.ReasonPhrase;
                }
                return await d.Content.ReadFromJsonAsync<T>();
            }
            catch(Exception)
            {
                // Any failure returns default with LastRequestFaild set, but LastRequestError
                // keeps its previous value.
                LastRequestFaild = true;
                return default;
            }
        }
        /// <summary>
        /// Always appends "/" before the joined parameters, so "items" with no parameters becomes
        /// "items/" and "items" with "7" becomes "items/7". Returns true only for a success status.
        /// With no per-call cancellation token, only client.Timeout limits the request.
        /// </summary>
        public async Task<bool> DeleteData(string apiurl = "", params string[] parameters)
        {
            try
            {
                LastRequestFaild = false;
                LastRequestErrorCode = 0;
                if (client == null)
                {
                    Init();
                }

                string s = string.Join("/", parameters);
                var d = await client.DeleteAsync(BaseUrl + apiurl + "/" + s);
                if (!d.IsSuccessStatusCode)
                {
                    LastRequestErrorCode = (int)d.StatusCode;
                    LastRequestError = d.ReasonPhrase;
                }
                return d.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                LastRequestFaild = true;
                return false;
            }
        }

        /// <summary>
        /// Posts the raw stream to BaseUrl + path + "/" + filename, reading it with a 10000-byte
        /// buffer and setting no content type. Unlike the other methods, it also sets
        /// LastRequestFaild on a non-success status, and it does not take semaphoreLock.
        /// </summary>
        public async Task PostStream(string filename, Stream fileContent, [CallerMemberName] string apiurl = "")
        {
            try
            {
                LastRequestFaild = false;
                LastRequestErrorCode = 0;
                if (apiurl.EndsWith("Async"))
                {
                    apiurl = apiurl.Remove(apiurl.Length - 5);
                }
                if (client == null)
                {
                    Init();
                }
                StreamContent sc = new(fileContent, 10000);

                var response = await client.PostAsync(BaseUrl + apiurl + "/" + filename, sc);
                if (!response.IsSuccessStatusCode)
                {
                    LastRequestErrorCode = (int)response.StatusCode;
                    LastRequestError = response.ReasonPhrase;
                    LastRequestFaild = true;
                }

            }
            catch (HttpRequestException)
            {
                LastRequestFaild = true;
            }
            catch (Exception)
            {
                LastRequestFaild = true;
            }
        }

        /// <summary>
        /// Builds the client, with UseCompression taking precedence over MessageHandler. The
        /// compressing handler asks for gzip and brotli and decompresses gzip, deflate and Brotli
        /// responses. Timeout and buffer size are applied here, and AddHeaders then sets the auth
        /// and custom headers.
        /// </summary>
        public void Init()
        {
            if (UseCompression)
            {

                var handler = new HttpClientHandler()
                {
                    AutomaticDecompression = System.Net.DecompressionMethods.GZip
                    | System.Net.DecompressionMethods.Deflate
                    | System.Net.DecompressionMethods.Brotli
                };
                client = new HttpClient(handler);
                client.DefaultRequestHeaders.AcceptEncoding.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("gzip"));
                client.DefaultRequestHeaders.AcceptEncoding.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("brotli"));
            }
            else if (MessageHandler != null)
            {
                client = new HttpClient(MessageHandler);
            }
            else
            {
                client = new HttpClient();
            }
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            client.Timeout = _timeout;
            // Caps buffered response bodies at int.MaxValue bytes, about 2 GB.
            client.MaxResponseContentBufferSize = int.MaxValue;
            AddHeaders();
        }
        /// <summary>
        /// Disposes the client if Init ever ran; a supplied MessageHandler is disposed along with
        /// it.
        /// </summary>
        public void Dispose()
        {
            client?.Dispose();
        }
    }
}
