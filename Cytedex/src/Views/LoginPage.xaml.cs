/*
 * Runs a web login in an embedded browser; once the browser lands on a site root, it stores the
 * browser's cookies in the session, reloads a feed and moves on. Callers build this page's URI
 * with NavigationUri, and OnNavigatedTo reads back the web URL, an optional page to open after
 * success and a flag for clearing the back stack. Browser_Loaded then starts the browser on that
 * URL plus device parameters. Back-stack entries are removed around the login so it does not
 * linger in the journal.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Cytedex.Views
{
    public partial class LoginPage : PhoneApplicationPage
    {
        /// <summary>
        /// Overwritten in OnNavigatedTo by the webUrl query value.
        /// </summary>
        private string _webPageUrl = "http://app.newsdaily.example/5/i/mobiili/kl_mobiili/login/form";
        /// <summary>
        /// Relative page URI opened after a successful login; when null or empty, the page goes
        /// back instead.
        /// </summary>
        private string _onSuccessPage;
        private bool _removeAllBackEntriesOnSuccess;

        public LoginPage()
        {
            InitializeComponent();
        }

        public static System.Uri NavigationUri(
            string webPageUrl,
            string onSuccessPage = null,
            bool removeAllBackEntriesOnSuccess = false)
        {
            // Each value is escaped so a URL with its own query string stays a single parameter,
            // e.g. a success page "/Views/A.xaml?x=1" becomes
            // "onSuccessPage=%2FViews%2FA.xaml%3Fx%3D1".
            var targetUrl = "/Views/LoginPage.xaml?webUrl=" + Uri.EscapeDataString(webPageUrl);
            if(!String.IsNullOrEmpty(onSuccessPage))
            {
                targetUrl += "&onSuccessPage=" + Uri.EscapeDataString(onSuccessPage);
            }

            if (removeAllBackEntriesOnSuccess)
            {
                targetUrl += "&removeAllBackEntriesOnSuccess=true";
            }

            return new System.Uri(targetUrl, UriKind.Relative);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The indexer requires webUrl to be present, and NavigationUri always adds it.
            _webPageUrl = NavigationContext.QueryString["webUrl"];

            if (NavigationContext.QueryString.ContainsKey("onSuccessPage"))
            {
                _onSuccessPage = NavigationContext.QueryString["onSuccessPage"];
            }

            if (NavigationContext.QueryString.ContainsKey("removeAllBackEntriesOnSuccess"))
            {
                // An unparsable value leaves the flag false, because TryParse writes false on
                // failure.
                Boolean.TryParse(
                    NavigationContext.QueryString["removeAllBackEntriesOnSuccess"],
                    out _removeAllBackEntriesOnSuccess);
            }
            
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Only forward navigations away from this page remove the newest back entry; Back
            // navigations leave the journal as it is.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                this.NavigationService.RemoveBackEntry();
            }
        }

        /*
         * User canceled login by pressing back, remove the page from journal
         */
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (!String.IsNullOrEmpty(_onSuccessPage))
            {
                this.NavigationService.RemoveBackEntry();
            }

            base.OnBackKeyPress(e);
        }

        /// <summary>
        /// Without a success page the login simply goes back. Otherwise one back entry is removed,
        /// then every remaining one when the clear flag is set, and only then is the success page
        /// opened; e.g. with entries Main, Sections and Notification and the flag set, all three
        /// are dropped first.
        /// </summary>
        private void ContinueToOnSuccessPage()
        {
            if (String.IsNullOrEmpty(_onSuccessPage))
            {
                this.NavigationService.GoBack();
                return;
            }

            this.NavigationService.RemoveBackEntry();

            while (_removeAllBackEntriesOnSuccess && this.NavigationService.CanGoBack)
            {
                this.NavigationService.RemoveBackEntry();
            }
            
            this.NavigationService.Navigate(
                new Uri(_onSuccessPage, UriKind.Relative));
        }

        // Browser

        private void Browser_Loaded(object sender, RoutedEventArgs e)
        {
            // Device parameters from the session manager are appended to the login URL before the
            // browser loads it.
            string deviceParams = PressEngine.SessionManager.DeviceURLParamsToUri(_webPageUrl);
            Browser.Navigate(new System.Uri(_webPageUrl + deviceParams));
        }

        private void Browser_Navigating(object sender, NavigatingEventArgs e)
        {
        }

        private void Browser_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            System.Windows.MessageBox.Show(
                AppResources.LoginNavigationFailure);
            // On a failed load the user is told, then taken back to the previous page.
            this.NavigationService.GoBack();
        }

        private void Browser_Navigated(object sender, NavigationEventArgs e)
        {
            // check token
            if (BrowserLoginSuccessful(e))
            {
                WebBrowser browser = sender as WebBrowser;

                var cookies = browser.GetCookies();

                // hide the browser
                browser.Visibility = Visibility.Collapsed;

                // save cookies to file
                PressEngine.SessionManager.Instance.AddCookies(cookies);
                PressEngine.SessionManager.Instance.DebugPrintCookies("Login complete");

                // Update screen from now logged as a subscriber
                App.PressEngine.LoadFeed("paauutiset", true);

                // Go to the specified destination page or back if none
                this.ContinueToOnSuccessPage();
            }
        }

        private bool BrowserLoginSuccessful(NavigationEventArgs e)
        {
            // Only scheme, host, port and path are compared, unescaped, so a query or fragment on
            // the landing URL does not matter; the login form's own path matches neither root.
            var uri = e.Uri.GetComponents(UriComponents.Scheme | UriComponents.Host | UriComponents.Port | UriComponents.Path, UriFormat.Unescaped);
            return "http://app.newsdaily.example/".Equals(uri) ||
                "http://touch.newsdaily.example/".Equals(uri);
        }
    }
}
