// Stand-in for the Windows Phone 8 SDK: Microsoft.Phone.Controls.WebBrowser. Navigate/Source load the page over HTTP
// (WebRequest, so the proxy setting and registered prefixes apply) with the cookie store that all browsers of the app
// share, following redirects; a relative URI is read from the app's isolated storage under Base. Events are raised on
// the UI thread: Navigating (cancellable), then Navigated and LoadCompleted, or NavigationFailed when the page cannot
// be had. No script engine: InvokeScript is recorded, ScriptNotify is raised by the host (RaiseScriptNotify).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class WebBrowser : Control
    {
        private static readonly CookieContainer Cookies = new CookieContainer();
        private static readonly Uri Blank = new Uri("about:blank");
        private int _generation;
        private string _html;
        private Uri _source;

        /// <summary>The browser's own part of the tree (the phone's browser template has borders that the app hooks).</summary>
        internal Border TemplateBorder { get; private set; }

        public WebBrowser()
        {
            TemplateBorder = new Border();
            Adopt(this, TemplateBorder, true);
        }

        public bool IsScriptEnabled { get; set; }
        public string Base { get; set; }

        /// <summary>The scripts invoked so far, each as its name and arguments.</summary>
        public List<string[]> InvokedScripts { get; } = new List<string[]>();

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event LoadCompletedEventHandler LoadCompleted;
        public event NavigationFailedEventHandler NavigationFailed;
        public event EventHandler<NotifyEventArgs> ScriptNotify;

        /// <summary>The page shown now; setting it navigates there.</summary>
        public Uri Source
        {
            get { return _source; }
            set { Navigate(value); }
        }

        public void Navigate(Uri uri)
        {
            int generation = ++_generation;
            Dispatcher.BeginInvoke(() => Load(uri, generation));
        }

        public void NavigateToString(string html)
        {
            int generation = ++_generation;
            Dispatcher.BeginInvoke(() => Show(Blank, html, generation));
        }

        /// <summary>The document shown now.</summary>
        public string SaveToString()
        {
            return _html;
        }

        /// <summary>The cookies that the shown page's site has set.</summary>
        public CookieCollection GetCookies()
        {
            return _source != null && _source.IsAbsoluteUri ? Cookies.GetCookies(_source) : new CookieCollection();
        }

        public object InvokeScript(string scriptName, params string[] args)
        {
            var call = new List<string> { scriptName };
            call.AddRange(args);
            InvokedScripts.Add(call.ToArray());
            return null;
        }

        /// <summary>For the host: the page's script calls window.external.notify(value).</summary>
        public void RaiseScriptNotify(string value)
        {
            ScriptNotify?.Invoke(this, new NotifyEventArgs(value));
        }

        private async void Load(Uri uri, int generation)
        {
            var navigating = new NavigatingEventArgs(uri);
            Navigating?.Invoke(this, navigating);
            if (navigating.Cancel || generation != _generation)
                return;
            string html;
            Uri final = uri;
            try
            {
                if (uri.IsAbsoluteUri)
                {
                    var request = (HttpWebRequest)WebRequest.Create(uri);
                    request.CookieContainer = Cookies;
                    WebResponse response;
                    try
                    {
                        response = await request.GetResponseAsync();
                    }
                    catch (WebException e) when (e.Response != null)
                    {
                        response = e.Response;
                    }
                    using (response)
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        final = response.ResponseUri;
                        html = await reader.ReadToEndAsync();
                    }
                }
                else
                {
                    IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                    string path = string.IsNullOrEmpty(Base) ? uri.OriginalString : Base + "/" + uri.OriginalString;
                    using (var reader = new StreamReader(store.OpenFile(path, FileMode.Open, FileAccess.Read)))
                    {
                        html = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                if (generation == _generation)
                    NavigationFailed?.Invoke(this, new NavigationFailedEventArgs(uri, e));
                return;
            }
            Show(final, html, generation);
        }

        private void Show(Uri uri, string html, int generation)
        {
            if (generation != _generation)
                return;
            _source = uri;
            _html = html;
            Navigated?.Invoke(this, new NavigationEventArgs(null, uri));
            LoadCompleted?.Invoke(this, new NavigationEventArgs(null, uri));
        }
    }

    public class NavigatingEventArgs : EventArgs
    {
        public NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
        public bool Cancel { get; set; }
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}

namespace System.Windows.Navigation
{
    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);
}
