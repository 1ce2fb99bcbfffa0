/*
 * Blocking page that shows a title and message passed as query-string parameters. It also drops
 * the previous page from the back stack, so Back does not return to it.
 */
using System;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Cytedex.Views
{
    public partial class UpdateRequiredPage : PhoneApplicationPage
    {
        public UpdateRequiredPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                if (NavigationContext.QueryString.ContainsKey("title"))
                {
                    Title.Text = NavigationContext.QueryString["title"];
                }
                if (NavigationContext.QueryString.ContainsKey("message"))
                {
                    Message.Text = NavigationContext.QueryString["message"];
                }
                // Removing the back entry leaves the user no way back into the app's earlier page
                // from here.
                NavigationService.RemoveBackEntry();
            }
            catch (Exception)
            {
            }
            base.OnNavigatedTo(e);
        }

    }
}
