/*
 * Tapping the logo brings the user to the main page. Without a back stack it navigates to
 * MainPage.xaml; otherwise it trims the stack to its oldest entry and goes back to that.
 */
using Cytedex.Utils;
using Microsoft.Phone.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cytedex.Views
{
    public partial class LogoButton : UserControl
    {
        public LogoButton()
        {
            InitializeComponent();
        }

        private void LogoImage_Tap(object sender, GestureEventArgs e)
        {
            var rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
            if (!rootFrame.CanGoBack)
                rootFrame.Navigate(new Uri("/Views/MainPage.xaml", UriKind.Relative));
            else
                UnwindToMainPage(rootFrame);
        }
        private static void UnwindToMainPage(PhoneApplicationFrame frame)
        {
            // With 3 back entries, 2 of the most recent are removed, and GoBack returns to the
            // oldest one.
            for (int count = frame.BackStack.Count(), j = 0; j < (count - 1); j++)
                frame.RemoveBackEntry();
            frame.GoBack();
        }

    }
}
