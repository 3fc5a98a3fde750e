using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace FenteTia.Proxy
{
    /// <summary>
    /// What the two HTTP clients share: Api (Basic credentials and device headers) and TokenApi
    /// (OAuth2 bearer token). A call named "XAsync" posts to BaseUrl + "X".
    /// </summary>
    public interface IApi : IDisposable
    {
        string BaseUrl { get; set; }
        bool LastRequestFaild { get; set; }
        string LastRequestError { get; }
        bool UseCompression { get; set; }
        HttpMessageHandler MessageHandler { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
        string TenandKey { get; set; }
        TimeSpan Timeout { get; set; }

        Task<R> PostDictionary<R>(Dictionary<string, object> values, [CallerMemberName] string apiurl = "");
        Task<R> PostDictionary<R>(Dictionary<string, object> values, bool compressData, [CallerMemberName] string apiurl = "");
        Task<R> PostData<T, R>(T data, bool compressData = false, [CallerMemberName] string apiurl = "");
        Task<T> GetData<T>(string apiurl = "", params string[] parameters);
        Task<bool> DeleteData(string apiurl = "", params string[] parameters);
        Task PostStream(string filename, Stream fileContent, [CallerMemberName] string apiurl = "");
    }
}
