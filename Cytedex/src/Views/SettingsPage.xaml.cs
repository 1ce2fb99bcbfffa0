/*
 * Binds the page to the engine's settings object, sends a tracking event on each arrival, and
 * mirrors the push-notification checkbox into push registration and the stored setting.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PressEngine;
using Cytedex.Views;

namespace Cytedex.Views
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        // Constructor
        public SettingsPage()
        {
            InitializeComponent();
            ContentPanel.DataContext = App.PressEngine.GetSettings();
        }



        // Track in At&T when coming to this view
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // track with At&T Adroit
            TrackerWrapper.ShowSettingsPageEvent();
        }



        private void PushNotifications_Click(object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) check state counts as off.
            bool pushNotificationsEnabled = ((CheckBox)sender).IsChecked == true;

            if (pushNotificationsEnabled)
            {
                RaltaZa.PushClient.RegisterAsync("Cytedex", Enumerable.Empty<String>());
            }
            else
            {
                RaltaZa.PushClient.UnregisterAsync("Cytedex", Enumerable.Empty<String>());
            }

            // The setting is stored right after the asynchronous register or unregister call is
            // started, without waiting for it to finish.
            App.PressEngine.GetSettings().PushNotificationsEnabled = pushNotificationsEnabled;

        }


    }
}
