/*
 * Shows a web page given by the uri query value and turns three kinds of links in it into app
 * navigation. A relative LOGIN link opens the login page, a registration link opens the
 * registration page, and a relative CLOSE link goes back. Both onward pages get the first
 * back-stack entry as their success target, and they ask for the back stack to be cleared on
 * success. Arriving here by Back passes straight through to the previous page.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Cytedex.Views
{
    public partial class NotificationPage : PhoneApplicationPage
    {
        private const string LOGIN_URL = "LOGIN";
        private const string CLOSE_URL = "CLOSE";

        public NotificationPage()
        {
            InitializeComponent();

            webContent.AddManagedUri(LOGIN_URL);
            webContent.AddManagedUri(CLOSE_URL);
            webContent.AddManagedUri("http://app.newsdaily.example/registration/mobile");
            webContent.ManagedUriNavigation += webContent_ManagedUriNavigation;
        }

        void webContent_ManagedUriNavigation(WebContentControl.UriEventArgs args)
        {
            // LOGIN and CLOSE are matched relative to the directory of the shown page; for a
            // BaseUrl of "a/b/page.html", the LOGIN link must equal "a/b/LOGIN".
            string path = ExtractDirectoryPath(this.BaseUrl, "/", true);
            string onSuccessPage = this.NavigationService.Source.ToString();

            // When there is one, the first back-stack entry replaces this page as the success
            // target.
            if (this.NavigationService.CanGoBack)
            {
                JournalEntry firstEntry = this.NavigationService.BackStack.FirstOrDefault();
                if (firstEntry != null)
                {
                    onSuccessPage = firstEntry.Source.ToString();
                }
            }

            if (args.Uri.Equals(path + LOGIN_URL))
            {
                this.NavigationService.Navigate(
                        LoginPage.NavigationUri(
                            "http://app.newsdaily.example/5/i/mobiili/kl_mobiili/login/form",
                            onSuccessPage,
                            true));
            }
            else if (args.Uri.StartsWith("http://app.newsdaily.example/registration/mobile"))
            {
                this.NavigationService.Navigate(
                        RegisterPage.NavigationUri(
                            args.Uri,
                            onSuccessPage,
                            true));
            }
            else if (args.Uri.Equals(path + CLOSE_URL))
            {
                this.NavigationService.GoBack();
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Back arrivals, such as returning from login or registration, skip this page by going
            // back again.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                this.NavigationService.GoBack();
                return;
            }

            // With no uri value, an empty address is shown.
            string paramUri = string.Empty;
            try
            {
                if (NavigationContext.QueryString.ContainsKey("uri"))
                {
                    paramUri = NavigationContext.QueryString["uri"];
                }
                this.BaseUrl = paramUri;
                webContent.ShowUri(paramUri);
            }
            catch (Exception)
            {
                // Errors from reading the query or loading the address leave an empty page.
                webContent.ShowHtml(string.Empty);
            }
        }


        /// <summary>
        /// Gets the base url (everything except last parameter that file optionally contains) from an URL.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string ExtractDirectoryPath(string fileName, string pathSeparator, bool includeSeparatorAtEnd)
        {
            // "a/b/c.html" gives "a/b/" with includeSeparatorAtEnd and "a/b" without it. With no
            // separator and includeSeparatorAtEnd, the result is an empty string.
            var lastSeparatorIndex = fileName.LastIndexOf(pathSeparator);
            return fileName.Substring(0, includeSeparatorAtEnd ? lastSeparatorIndex + 1 : lastSeparatorIndex);
        }

        /// <summary>
        /// Set from the uri query value on each fresh arrival; ManagedUriNavigation resolves
        /// relative links against it.
        /// </summary>
        public string BaseUrl { get; private set; }
    }
}
