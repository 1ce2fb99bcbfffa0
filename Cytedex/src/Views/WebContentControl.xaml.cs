/*
 * Wraps a WebBrowser that shows either an HTML string or one remote page and intercepts every
 * other navigation. Browser_Navigating lets only the URI stored by ShowUri through. It cancels the
 * rest, and sends URIs matching a pattern registered through AddManagedUri to
 * ManagedUriNavigation. All other URIs are announced through ExternalBrowserLaunched and opened in
 * the system browser.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using PressEngine;
using Microsoft.Phone.Controls;
using Cytedex.Utils;

namespace Cytedex.Views
{
    public partial class WebContentControl : UserControl
    {
        public delegate void UriEventHandler(UriEventArgs args);
        public event UriEventHandler ManagedUriNavigation;
        public event UriEventHandler ExternalBrowserLaunched;

        public class UriEventArgs : EventArgs
        {
            public String Uri { get; set; }
        }

        private ObservableCollection<Regex> _managedUris;
        private string _content;
        private WebBrowserHelper _browserHelper;
        private Uri _uri;

        public WebContentControl()
        {
            _managedUris = new ObservableCollection<Regex>();
            // The helper needs the Browser element that InitializeComponent creates, so it must be
            // built after that call.
            InitializeComponent();
            _browserHelper = new WebBrowserHelper(Browser);

            _browserHelper.ScrollDisabled = false;
        }

        public string BrowserContent
        {
            get { return _content; }
            set { _content = value; Browser.NavigateToString(_content); }
        }

        public bool ZoomDisabled
        {
            get { return _browserHelper.ZoomDisabled; }
            set { _browserHelper.ZoomDisabled = value; }
        }

        public bool ScrollDisabled
        {
            get { return _browserHelper.ScrollDisabled; }
            set { _browserHelper.ScrollDisabled = value; }
        }

        public void ShowHtml(string html)
        {
            // Clearing the allowed URI means any link clicked in this HTML is intercepted instead
            // of loaded in place.
            _uri = null;
            Browser.NavigateToString(html);
        }

        public void ShowUri(string uri)
        {
            try
            {
                string deviceParams = SessionManager.DeviceURLParamsToUri(uri);
                // The stored URI includes the appended device parameters, so the browser's own
                // navigation to it equals _uri and passes Browser_Navigating. If building it
                // throws, _uri and the current page stay as they were.
                _uri = new Uri(uri + deviceParams, UriKind.Absolute);
                Browser.Source = _uri;
            }
            catch (Exception)
            {
            }
        }

        public void AddManagedUri(string uri)
        {
            try
            {
                // The pattern is unanchored unless it says otherwise, so "/article/" matches any
                // URI containing that text. An invalid pattern throws, is ignored here, and is
                // never matched.
                _managedUris.Add(new Regex(uri));
            }
            catch (Exception)
            {
            }
        }

        private void Browser_Navigating(object sender, NavigatingEventArgs e)
        {
            // Only the exact page set by ShowUri may load inside the control; everything else is
            // cancelled below.
            if(_uri != null && _uri.Equals(e.Uri))
            {
                return;
            }
            e.Cancel = true;
            UriEventArgs args = new UriEventArgs();
            args.Uri = e.Uri.ToString();
            if (matchesRegex(e.Uri.ToString()))
            {
                try
                {
                    ManagedUriNavigation(args);
                }
                catch (System.Exception)
                {
                    // Handled
                }
            }
            else
            {
                try
                {
                    // Listeners are told before the system browser opens, and the external task
                    // runs even without a listener.
                    if (ExternalBrowserLaunched != null)
                        ExternalBrowserLaunched(args);
                    WebBrowserTask browser = new WebBrowserTask();
                    browser.Uri = e.Uri;
                    browser.Show();
                }
                catch (Exception)
                {
                    // Handled
                }
            }
        }

        /// <summary>
        /// The first matching pattern decides. With no patterns registered it returns false, so
        /// every intercepted link opens externally.
        /// </summary>
        private bool matchesRegex(string uri)
        {
            foreach (Regex regex in _managedUris)
            {
                if (regex.IsMatch(uri))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
