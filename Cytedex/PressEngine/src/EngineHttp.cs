using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using SydeVex.Networking;

namespace PressEngine
{
    /// <summary>
    /// The engine's requests to its backend, through SydeVex's launcher: GETs with the device
    /// parameters and the session's cookies (and no others).
    /// </summary>
    internal static class EngineHttp
    {
        public const string BaseUrl = "http://app.newsdesk.example/pressengine/";

        private static readonly NetworkRequestLauncher Launcher = new NetworkRequestLauncher(new HttpClient(
            new HttpClientHandler { UseCookies = false, AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate })
            { Timeout = TimeSpan.FromSeconds(30) });

        public static Task<JsonResponse<T>> GetJson<T>(string path) where T : new()
        {
            return Launcher.ExecuteAsync<NetworkRequest, JsonResponse<T>>(CreateRequest(path));
        }

        public static Task<NetworkResponse> Get(string path)
        {
            return Launcher.ExecuteAsync<NetworkRequest, NetworkResponse>(CreateRequest(path));
        }

        private static NetworkRequest CreateRequest(string path)
        {
            string url = BaseUrl + path;
            var request = new NetworkRequest(url + SessionManager.DeviceURLParamsToUri(url));
            string cookies = SessionManager.Instance.CookieHeader;
            if (cookies.Length > 0)
            {
                request.Headers["Cookie"] = cookies;
            }
            return request;
        }

        /// <summary>
        /// Runs the action on the UI thread: at once when already there, otherwise queued.
        /// </summary>
        public static void OnUiThread(Action action)
        {
            if (Deployment.Current.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Deployment.Current.Dispatcher.BeginInvoke(action);
            }
        }
    }
}
