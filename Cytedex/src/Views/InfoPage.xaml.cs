/*
 * An information page whose taps open an email draft, or open the browser at terms or privacy
 * addresses taken from AppResources. It reports a settings-page event to the tracker whenever it
 * is navigated to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace Cytedex.Views
{
    public partial class InfoPage : PhoneApplicationPage
    {
        public InfoPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Runs on every navigation to the page, including a return to it, so each arrival
            // counts as one event.
            TrackerWrapper.ShowSettingsPageEvent();
        }

        private void Email_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Any exception from building or showing the task is caught and dropped, so a failed
            // tap simply does nothing.
            try
            {
                var emailComposeTask = new EmailComposeTask();
                emailComposeTask.To = AppResources.InfoEmail;
                emailComposeTask.Subject = AppResources.InfoEmailSubject;
                emailComposeTask.Body = "";
                emailComposeTask.Show();
            }
            catch (Exception) { }
        }

        private void Terms_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            try
            {
                var webTask = new WebBrowserTask();
                // UriKind.Absolute makes the Uri constructor throw for a relative or malformed
                // resource string, and that exception ends in the empty catch.
                webTask.Uri = new Uri(AppResources.InfoOnlineContentTermsUrl, UriKind.Absolute);
                webTask.Show();
            }
            catch (Exception) { }
        }

        private void Privacy_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            try
            {
                var webTask = new WebBrowserTask();
                webTask.Uri = new Uri(AppResources.InfoOnlineContentPrivacyUrl, UriKind.Absolute);
                webTask.Show();
            }
            catch (Exception) { }
        }
    }
}
