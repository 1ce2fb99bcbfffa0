using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;

namespace PressEngine
{
    /// <summary>
    /// The user's web session: the cookies that the login and registration pages set. They go
    /// with every request of the engine and of WebClientSession, and are kept in the application
    /// settings. LoggedIn holds while the session cookie is there.
    /// </summary>
    public class SessionManager : INotifyPropertyChanged
    {
        private const string CookiesKey = "PressEngine.Cookies";
        private const string SessionCookieName = "kl_session";

        private static SessionManager _instance;
        private readonly List<Cookie> _cookies = new List<Cookie>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The app's version, sent with every request so that the backend can ask for an update.
        /// </summary>
        public static string AppVersion { get; set; }

        public static SessionManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SessionManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// How many order book levels the session sees in real time; given by the backend with
        /// each stock.
        /// </summary>
        public int RealTimeStockLevels { get; set; }

        private SessionManager()
        {
            object saved;
            if (IsolatedStorageSettings.ApplicationSettings.TryGetValue(CookiesKey, out saved) && saved is string[])
            {
                foreach (string line in (string[])saved)
                {
                    string[] parts = line.Split('\t');
                    _cookies.Add(new Cookie(parts[0], parts[1], parts[3], parts[2]));
                }
            }
        }

        public bool LoggedIn
        {
            get
            {
                lock (_cookies)
                {
                    return _cookies.Any(c => c.Name == SessionCookieName && !c.Expired);
                }
            }
        }

        /// <summary>
        /// Adds the cookies, each replacing an earlier one of the same name, domain and path, and
        /// keeps them.
        /// </summary>
        public void AddCookies(CookieCollection cookies)
        {
            bool wasLoggedIn = LoggedIn;
            lock (_cookies)
            {
                foreach (Cookie cookie in cookies)
                {
                    _cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path);
                    _cookies.Add(cookie);
                }
            }
            SaveToIsolatedStorage();
            NotifyLoggedIn(wasLoggedIn);
        }

        public void ClearCookies()
        {
            bool wasLoggedIn = LoggedIn;
            lock (_cookies)
            {
                _cookies.Clear();
            }
            SaveToIsolatedStorage();
            NotifyLoggedIn(wasLoggedIn);
        }

        public void SaveToIsolatedStorage()
        {
            string[] lines;
            lock (_cookies)
            {
                lines = _cookies.Where(c => !c.Expired).Select(c => string.Join("\t", c.Name, c.Value, c.Domain, c.Path)).ToArray();
            }
            IsolatedStorageSettings.ApplicationSettings[CookiesKey] = lines;
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        public void DebugPrintCookies(string title)
        {
            Debug.WriteLine(title + ": " + CookieHeader);
        }

        /// <summary>
        /// The value of the Cookie header that carries the session; empty without cookies.
        /// </summary>
        internal string CookieHeader
        {
            get
            {
                lock (_cookies)
                {
                    return string.Join("; ", _cookies.Where(c => !c.Expired).Select(c => c.Name + "=" + c.Value));
                }
            }
        }

        /// <summary>
        /// The device's query parameters for url, starting with "?" or, when url already has a
        /// query, with "&amp;".
        /// </summary>
        public static string DeviceURLParamsToUri(string url)
        {
            return (url.Contains("?") ? "&" : "?") + "device=wp8&version=" + Uri.EscapeDataString(AppVersion ?? "");
        }

        private void NotifyLoggedIn(bool wasLoggedIn)
        {
            if (wasLoggedIn != LoggedIn && PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("LoggedIn"));
            }
        }
    }

    /// <summary>
    /// A WebClient whose requests carry the session's cookies.
    /// </summary>
    public class WebClientSession : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            string cookies = SessionManager.Instance.CookieHeader;
            if (cookies.Length > 0)
            {
                request.Headers[HttpRequestHeader.Cookie] = cookies;
            }
            return request;
        }
    }
}
