/*
 * A user control that reports page views by loading a small HTML page with a tracking script into
 * its WebBrowser. SendSpringEvent joins the non-empty ids into a normalised, escaped path under a
 * fixed base URL and substitutes that URL into the HTML template. If the browser is not loaded
 * yet, only the latest URL is kept and it is sent on the Loaded event. Unloaded makes later events
 * wait again until the next load. The navigation and script-notify handlers take no action.
 */
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using System;

namespace Cytedex.Views
{
    public partial class AnalyticsJSControl : UserControl
    {
        private const string SPRING_BASE_URL = "http://app.news.example/wp_app";
        private const string SPRING_HTML_JS = "<html><head></head><body>" +
                                        "<script type=\"text/javascript\" src=\"http://app.news.example/assets/spring.js\"></script>" +
                                        "<script type=\"text/javascript\">" +
                                        "    var sp_e0 = { \"s\" : \"m-kl-wp\", \"cp\" : \"mobiili/wp\", \"url\" : \"%URL\"};" +
                                        "    spring.c(sp_e0);" +
                                        "    window.external.notify(\"Complete!\")" +
                                        "</script></body>";

        private bool _browserReady;
        /// <summary>
        /// Holds a single URL, so a second event before loading replaces the first.
        /// </summary>
        private string _pendingEvent;
        
        public AnalyticsJSControl()
        {
            InitializeComponent();
        }

        public void SendSpringEvent(params string[] ids)
        {
            string eventUrlPath = string.Empty;
            foreach(string s in ids)
            {
                if(string.IsNullOrEmpty(s))
                {
                    // Sometimes we get null ids, e.g. if the article has already been deleted.
                    // In that case skip null segments.
                    continue;
                }
                // Example: ids "Talous" and "Pörssi Uutiset" give "/talous/porssi_uutiset"; the
                // text is lowered before ä, ö and å are folded, so capitals are folded too.
                eventUrlPath += "/" + Uri.EscapeDataString(s.ToLower().Replace(" ", "_").Replace("ä", "a").Replace("ö", "o").Replace("å", "a"));
            }
            // If every id was null or empty, nothing is sent or queued.
            if (!string.IsNullOrEmpty(eventUrlPath))
            {
                string url = SPRING_BASE_URL + eventUrlPath;

                // Queue event until the browser is ready.
                if (!TryRunScript(url))
                {
                    _pendingEvent = url;
                }
            }
        }
        
        void WebBrowser_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _browserReady = true;
            if (_pendingEvent != null)
            {
                TryRunScript(_pendingEvent);
                // Cleared after the send attempt, which succeeds here because _browserReady was
                // just set.
                _pendingEvent = null;
            }
        }

        void WebBrowser_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _browserReady = false;
        }

        private void WebBrowser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Data sent. Do nothing.
        }

        private bool TryRunScript (string url)
        {
            if (_browserReady)
            {
                // The URL replaces %URL inside the script's object literal, and the whole page is
                // reloaded for each event.
                WebBrowser.NavigateToString(SPRING_HTML_JS.Replace("%URL", url));
                return true;
            }
            return false;
        }

        private void WebBrowser_ScriptNotify(object sender, NotifyEventArgs e)
        {
            // Script has no need to notify back.
        }
    }
}
