/*
 * Hosts a web registration page in a browser control and, once the browser reaches a fixed success
 * address, copies its cookies into the session, reloads a feed and moves on. NavigationUri encodes
 * the target URL, an optional success page and a back-stack flag, which OnNavigatedTo reads back
 * before Browser_Loaded opens the URL. Back-stack entries are removed when leaving forward, on
 * back when a success page is set, and on success.
 */
using Microsoft.Phone.Controls;
using PressEngine;
using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using System.Windows.Navigation;


namespace Cytedex.Views {
    public partial class RegisterPage : PhoneApplicationPage {
        private string _webPageUrl = "";
        private string _onSuccessPage;
        private bool _removeAllBackEntriesOnSuccess;

        public RegisterPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Each value is escaped so it survives as one query parameter; onSuccessPage is left out
        /// when null or empty, and the flag appears only when true.
        /// </summary>
        public static Uri NavigationUri(string webPageUrl, string onSuccessPage = null, bool removeAllBackEntriesOnSuccess = false)
        {
            string uri = "/Views/RegisterPage.xaml?webUrl=" + Uri.EscapeDataString(webPageUrl);
            if (!string.IsNullOrEmpty(onSuccessPage)) {
                uri += "&onSuccessPage=" + Uri.EscapeDataString(onSuccessPage);
            }
            if (removeAllBackEntriesOnSuccess) {
                uri += "&removeAllBackEntriesOnSuccess=true";
            }
            return new Uri(uri, UriKind.Relative);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e) {
            _webPageUrl = NavigationContext.QueryString["webUrl"];
            if (NavigationContext.QueryString.ContainsKey("onSuccessPage")) {
                _onSuccessPage = NavigationContext.QueryString["onSuccessPage"];
            }
            if (NavigationContext.QueryString.ContainsKey("removeAllBackEntriesOnSuccess")) {
                // An unparsable value leaves the flag false, as TryParse sets its out argument to
                // false on failure.
                Boolean.TryParse(NavigationContext.QueryString["removeAllBackEntriesOnSuccess"], out _removeAllBackEntriesOnSuccess);
            }

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e) {
            base.OnNavigatedFrom(e);

            // Only forward navigation to a new page removes the newest back-stack entry.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New) {
                this.NavigationService.RemoveBackEntry();
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e) {
            // With a success page set, one back-stack entry is removed before the back navigation
            // runs.
            if (!string.IsNullOrEmpty(_onSuccessPage)) {
                NavigationService.RemoveBackEntry();
            }
            base.OnBackKeyPress(e);
        }

        /// <summary>
        /// Without a success page it simply goes back; with one it drops the newest back entry, and
        /// every remaining entry when the flag is set, then opens the success page. E.g. with the
        /// flag false and two back entries, one is removed and one stays behind the success page.
        /// </summary>
        private void ContinueToOnSuccessPage() {
            if (string.IsNullOrEmpty(_onSuccessPage)) {
                NavigationService.GoBack();
            } else {
                NavigationService.RemoveBackEntry();
                while (_removeAllBackEntriesOnSuccess && NavigationService.CanGoBack) {
                    NavigationService.RemoveBackEntry();
                }
                NavigationService.Navigate(new Uri(_onSuccessPage, UriKind.Relative));
            }
        }

        private void Browser_Loaded(object sender, RoutedEventArgs e) {
            // The Uri constructor without a kind argument requires webUrl to be absolute.
            Browser.Navigate(new Uri(_webPageUrl));
        }

        private void Browser_Navigating(object sender, NavigatingEventArgs e) {
        }

        private void Browser_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Any load failure shows a message and leaves the page.
            MessageBox.Show(AppResources.RegisterNavigationFailure);
            NavigationService.GoBack();
        }

        private void Browser_Navigated(object sender, NavigationEventArgs e) {
            Debug.WriteLine("* * RegisterPage.Browser_Navigated()");
            if (BrowserLoginSuccessful(e)) {
                Debug.WriteLine("* * RegisterPage.Browser_Navigated(): success");

                WebBrowser browser = sender as WebBrowser;
                // The browser is hidden, then its cookies are logged and added to SessionManager
                // before the feed reload and the move to the next page.
                CookieCollection cookies = browser.GetCookies();
                browser.Visibility = System.Windows.Visibility.Collapsed;

                foreach (var element in cookies) {
                    Cookie cookie = (Cookie)element;
                    Debug.WriteLine("Cookie from browser: {0} / {1} ", cookie.Name, cookie.Path);
                }

                SessionManager.Instance.AddCookies(cookies);
                SessionManager.Instance.DebugPrintCookies("Register complete");

                App.PressEngine.LoadFeed("paauutiset", true);
                ContinueToOnSuccessPage();
            }
        }

        private bool BrowserLoginSuccessful(NavigationEventArgs e) {
            // Compares only scheme, host, port and unescaped path, so query strings and fragments
            // do not affect the match, and a default port is left out of the string.
            string completeUriString = e.Uri.GetComponents(UriComponents.Scheme | UriComponents.Host | UriComponents.Port | UriComponents.Path, UriFormat.Unescaped);
            if (completeUriString.Equals("http://app.cytedex.example/")) { // reqistering to paywall
                return true;
            } else {
                return false;
            }
        }
    }
}
