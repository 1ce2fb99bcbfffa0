/*
 * Shows a two-tab stock list, with the OMX Helsinki data on the first tab and the user's own list
 * on the second, both in the same TabContent list box whose ItemsSource is swapped when the tab
 * changes. Change notices from the shared StockListData and from SessionManager's login state lead
 * to updateContentVisibility. That method decides which of the list, the failure text, the login
 * prompt and the empty-list text are shown. A loading-overlay flag set through
 * HandleOverlayVisible overrides all of these. Tapping an item opens StockPage with the item's id
 * in the query string.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Cytedex.Utils;
using PressEngine;
using PressEngine.ExtensionMethods;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Phone.Info;

namespace Cytedex.Views
{
    public partial class StockList : UserControl
    {
        /// <summary>
        /// Tab1 is 0, so a new control starts on the OMX Helsinki tab without any assignment to
        /// _selectedTab.
        /// </summary>
        public enum TabId { Tab1 = 0, Tab2 = 1 };

        /// <summary>
        /// While true, updateContentVisibility collapses both the contents and the failure text,
        /// whatever the data holds.
        /// </summary>
        bool _loadingOverlayVisible = false;
        /// <summary>
        /// Currently selected tab.
        /// </summary>
        TabId _selectedTab;

        public StockList()
        {
            InitializeComponent();

            // StockListData changes may rebind the visible list; login changes only re-run the
            // visibility logic.
            App.PressEngine.StockListData.PropertyChanged += StockListData_PropertyChanged;
            SessionManager.Instance.PropertyChanged += SessionManager_PropertyChanged;

            // The tab headers take the list names from the data, upper-cased; this dereferences
            // OMXHelsinki and OwnList, so both must exist when the control is built.
            TabHeader1.Text = App.PressEngine.StockListData.OMXHelsinki.Name.ToUpper();
            TabHeader2.Text = App.PressEngine.StockListData.OwnList.Name.ToUpper();

            // Needed because SelectTab ignores a request for the tab that is already selected, so
            // SelectTab(Tab1) would not bind the initial OMX list.
            updateOMXItems();
            updateContentVisibility();
        }

        /// <summary>
        /// Only the list for the tab on screen is rebound; the hidden tab's data is picked up when
        /// SelectTab switches to it. Visibility is recomputed for every property name, including
        /// ones the switch does not match.
        /// </summary>
        void StockListData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case ("OMXHelsinki"):
                    if (_selectedTab == TabId.Tab1) updateOMXItems();
                    break;
                case ("OwnList"):
                    if (_selectedTab == TabId.Tab2) updateOwnListItems();
                    break;
            }
            updateContentVisibility();
        }

        /// <summary>
        /// Updates contents of the list box in OMX Helsinki tab.
        /// </summary>
        private void updateOMXItems() 
        {
            // TabContent is shared by both tabs, so whichever update runs last decides what the
            // list shows; each tab has its own fetched-time element bound to its own list.
            ContentFetchedTime.DataContext = App.PressEngine.StockListData.OMXHelsinki;
            TabContent.ItemsSource = App.PressEngine.StockListData.OMXHelsinki;
        }

        /// <summary>
        /// Updates contents of the list box in own list tab.
        /// </summary>
        private void updateOwnListItems()
        {
            ContentFetchedTime2.DataContext = App.PressEngine.StockListData.OwnList;
            TabContent.ItemsSource = App.PressEngine.StockListData.OwnList;
        }

        void SessionManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("LoggedIn"))
            {
                updateContentVisibility();
            }
        }

        /// <summary>
        /// The checks run in this order: overlay, then OMX data, then tab. Example: on the own-list
        /// tab, with a logged-in user and an empty OMX list, the failure text shows and the own
        /// list stays hidden, because the OMX check comes before the tab check.
        /// </summary>
        private void updateContentVisibility()
        {
            if (_loadingOverlayVisible)
            {
                contents.Visibility = Visibility.Collapsed;
                failedTextBlock.Visibility = Visibility.Collapsed;
            }
            else if (App.PressEngine.StockListData == null || App.PressEngine.StockListData.OMXHelsinki == null || App.PressEngine.StockListData.OMXHelsinki.Count == 0)
            {
                contents.Visibility = Visibility.Collapsed;
                failedTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                contents.Visibility = Visibility.Visible;
                failedTextBlock.Visibility = Visibility.Collapsed;

                if (_selectedTab == TabId.Tab2)                         // Own list selected
                {
                    ContentFetchedTime.Visibility = Visibility.Collapsed;
                    ContentFetchedTime2.Visibility = Visibility.Collapsed;

                    // Login is checked before emptiness, so a logged-out user sees the login
                    // prompt even if OwnList still holds items.
                    if (!SessionManager.Instance.LoggedIn)    // User is not logged in
                    {
                        TabContent.Visibility = Visibility.Collapsed;
                        ownListEmptyText.Visibility = Visibility.Collapsed;
                        ownListLoginText.Visibility = Visibility.Visible;
                    }
                    else if (App.PressEngine.StockListData == null || App.PressEngine.StockListData.OwnList == null || App.PressEngine.StockListData.OwnList.Count == 0)   // User has no items in own list
                    {
                        TabContent.Visibility = Visibility.Collapsed;
                        ownListEmptyText.Visibility = Visibility.Visible;
                        ownListLoginText.Visibility = Visibility.Collapsed;
                    }
                    else                                                // Own list has items
                    {
                        TabContent.Visibility = Visibility.Visible;
                        // ContentFetchedTime2 is shown only in this branch, so an empty own list
                        // shows no fetched time.
                        ContentFetchedTime2.Visibility = Visibility.Visible;
                        ownListEmptyText.Visibility = Visibility.Collapsed;
                        ownListLoginText.Visibility = Visibility.Collapsed;
                    }
                }
                else                                                    // OMX Helsinki selected
                {
                    TabContent.Visibility = Visibility.Visible;
                    ownListEmptyText.Visibility = Visibility.Collapsed;
                    ownListLoginText.Visibility = Visibility.Collapsed;
                    ContentFetchedTime.Visibility = Visibility.Visible;
                    ContentFetchedTime2.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// The tapped element's DataContext must be a StockListItem with a non-empty Id, or the tap
        /// is ignored. The id goes into the query string that StockPage reads in OnNavigatedTo.
        /// </summary>
        private void stockItemTapped(object sender, GestureEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;
            if (button == null) return;

            StockListData.StockListItem item = button.DataContext as StockListData.StockListItem;
            if (item == null || string.IsNullOrEmpty(item.Id)) return;

            PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
            rootFrame.Navigate(new Uri(string.Format("/Views/StockPage.xaml?id={0}", item.Id), UriKind.Relative));

        }

        /// <summary>
        /// Records the overlay state and recomputes visibility at once, so the list hides or
        /// reappears as soon as the overlay changes.
        /// </summary>
        internal void HandleOverlayVisible(bool visible)
        {
            _loadingOverlayVisible = visible;
            updateContentVisibility();
        }

        /// <summary>
        /// Changes selected tab to OMX Helsinki.
        /// </summary>
        private void TabHeader1_Tap(object sender, GestureEventArgs e)
        {
            SelectTab(TabId.Tab1);
        }

        /// <summary>
        /// Changes selected tab to own list.
        /// </summary>
        private void TabHeader2_Tap(object sender, GestureEventArgs e)
        {
            SelectTab(TabId.Tab2);
        }

        /// <summary>
        /// Changes currently selected tab.
        /// </summary>
        /// <param name="selectedTab"></param>
        public void SelectTab(TabId selectedTab)
        {
            // Tapping the tab that is already selected does nothing: no restyle, no rebind and no
            // scroll reset.
            if (selectedTab != _selectedTab)
            {
                _selectedTab = selectedTab;
                switch (_selectedTab)
                {
                    case (TabId.Tab1):
                        // Each branch sets all six brushes for both tabs from application
                        // resources, so the result does not depend on which tab was selected
                        // before.
                        TabLine1.Stroke = Application.Current.Resources["tabSelectedHeaderColor"] as Brush;
                        TabLine2.Stroke = Application.Current.Resources["tabUnselectedHeaderColor"] as Brush;
                        TabHeader1.Foreground = Application.Current.Resources["pivotSelectedHeaderColor"] as Brush;
                        TabHeader2.Foreground = Application.Current.Resources["pivotUnselectedHeaderColor"] as Brush;
                        TabCell1.Background = Application.Current.Resources["pivotSelectedBgColor"] as Brush;
                        TabCell2.Background = Application.Current.Resources["pivotUnselectedBgColor"] as Brush;
                        updateOMXItems();
                        break;
                    case (TabId.Tab2):
                        TabLine1.Stroke = Application.Current.Resources["tabUnselectedHeaderColor"] as Brush;
                        TabLine2.Stroke = Application.Current.Resources["tabSelectedHeaderColor"] as Brush;
                        TabHeader1.Foreground = Application.Current.Resources["pivotUnselectedHeaderColor"] as Brush;
                        TabHeader2.Foreground = Application.Current.Resources["pivotSelectedHeaderColor"] as Brush;
                        TabCell1.Background = Application.Current.Resources["pivotUnselectedBgColor"] as Brush;
                        TabCell2.Background = Application.Current.Resources["pivotSelectedBgColor"] as Brush;
                        updateOwnListItems();
                        break;

                }
                // Runs after _selectedTab changes, because the visibility rules differ per tab.
                updateContentVisibility();

                // Scroll list box to top.
                ScrollViewer scrollViewer = ElementFinder.GetDescendantByType(TabContent, typeof(ScrollViewer)) as ScrollViewer;
                // If no ScrollViewer is found inside the list box, the scroll reset is skipped.
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToVerticalOffset(0);
                }
            }
        }

        /// <summary>
        /// Opens new login page
        /// </summary>
        private void ownListLoginText_Tap(object sender, GestureEventArgs e)
        {
            // A logged-in user tapping here gets no response; once login changes,
            // SessionManager_PropertyChanged recomputes visibility.
            if (!SessionManager.Instance.LoggedIn)
            {
                (Application.Current as App).ShowLoginPage();
            }
        }

        /// <summary>
        /// Opens own list page in browser.
        /// </summary>
        private void ownListCytedexLink_Tap(object sender, GestureEventArgs e)
        {
            // Opens the own-list web page in the phone's browser; no login check is made here.
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            webBrowserTask.Uri = new Uri("http://www.finance-news.example/omalista", UriKind.Absolute);
            webBrowserTask.Show();
        }
    }
}
