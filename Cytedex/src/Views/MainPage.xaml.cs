/*
 * Drives the main pivot page. Headline and latest lists, category tiles, daily paper, finance and
 * stock lists all take their data from App.PressEngine. A loading overlay shows while the selected
 * pivot's feeds are still loading. The tapped article list's scroll offset is remembered and
 * restored on back navigation. On first run it shows a welcome message and opens the first unread
 * notification once the push prompt is done. Pivot indices map to feed ids in CurrentFeedId and
 * IsVisibleFeedLoaded, and to tracking names in mainPivot_SelectionChanged, so all three must stay
 * in step.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PressEngine;
using System.Windows.Navigation;
using Cytedex.Utils;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Tasks;
using RaltaZa;
using Cytedex.Views;

namespace Cytedex
{
    public partial class MainPage : PhoneApplicationPage
    {
        #region Contructor and properties

        /// <summary>
        /// Set when an article is tapped, then used and cleared in the next OnNavigatedTo.
        /// </summary>
        private ArticleList _scrollTarget = null;
        private double _scrollOffset = 0;

        /// <summary>
        /// Holds the notification found by the first-run update until
        /// DisplayFirstUnreadNotification can show it.
        /// </summary>
        private Notification FirstUnreadNotification = null;

        // Constructor
        public MainPage()
        {
            InitializeComponent();
            DataContext = App.PressEngine;

            headlineArticleList.DataContext = App.PressEngine.MainSectionVisual();
            App.PressEngine.MainSection().Articles.CollectionChanged += Articles_CollectionChanged;
            App.PressEngine.LatestSectionMainPageVisual().ListButtonToBottom(AppResources.ArticlesLatestMainPageListButton);
            latestArticleList.DataContext = App.PressEngine.LatestSectionMainPageVisual();
            App.PressEngine.LatestSection().Articles.CollectionChanged += Articles_CollectionChanged;

            categoryList.ItemsSource = App.PressEngine.SectionsForCategoriesPage();
            dailyPaperItem.DailyPaperSelected += dailyPaperItem_DailyPaperSelected;

            // Wrapped in a lambda because the event passes no arguments.
            App.PressEngine.IsLoadingChanged += () => HandleLoadStateChanged();
            loadingOverlay.VisibilityChanged += new Action<bool>(loadingOverlay_VisibilityChanged);
            SessionManager.Instance.PropertyChanged += new PropertyChangedEventHandler(SessionManager_PropertyChanged);
            // Sets the initial text; later changes arrive through SessionManager_PropertyChanged.
            UpdateLoginMenuItemText();

            financeList.RegisterExternalClickHandler("OMXHPI", HandleFinanceListClick);
            // Given after the handler, since the grid's tiles take their handlers when it is built.
            financeList.FinanceData = App.PressEngine.FinanceData;
        }

        private void HandleFinanceListClick(string itemId, string stockId)
        {
            if (itemId.Equals("OMXHPI")) // Don't care about stockId, it can be null when using additional logic at backend
            {
                // Index 3 is the stock list pivot, matching "stocklist" in CurrentFeedId.
                stockList.SelectTab(StockList.TabId.Tab1);
                mainPivot.SelectedIndex = 3;
            }
        }

        private void UpdateLoginMenuItemText()
        {
            // Relies on the first application bar menu item being the login item; any other item
            // type makes the cast throw.
            var loginMenu = (ApplicationBarMenuItem) ApplicationBar.MenuItems[0];
            loginMenu.Text = SessionManager.Instance.LoggedIn ? AppResources.MenuItemLogoutText : AppResources.MenuItemLoginText;
        }

        private void SessionManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("LoggedIn"))
            {
                UpdateLoginMenuItemText();
            }
        }

        #endregion Constructor and properties

        void loadingOverlay_VisibilityChanged(bool visible)
        {
            // Both lists are told about overlay visibility so they can react while it covers them.
            financeList.HandleOverlayVisible(visible);
            stockList.HandleOverlayVisible(visible);            
        }       

        public void dailyPaperItem_DailyPaperSelected(object sender, DailyPaperSelectionArgs args)
        {
            NavigationService.NavigateToDailyPaperPage(args.SelectedDay);
        }

        public void Articles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender != null)
            {
                // The whole collection is counted, whatever change the event reports.
                var items = (sender as System.Collections.ICollection);

                if (items != null)
                {
                    if (sender == App.PressEngine.MainSection().Articles)
                    {
                        // The whole collection is counted, so a reset or removal that empties it
                        // shows the text too.
                        noHeadlineArticlesText.Visibility = items.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else if (sender == App.PressEngine.LatestSection().Articles)
                    {
                        noLatestArticlesText.Visibility = items.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
                    }
                }
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Removed on leaving and re-added in OnNavigatedTo, so the handler is attached once
            // per visit and feed loads are ignored while away.
            App.PressEngine.FeedLoadCompletedEvent -= OnFeedLoaded;
            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            Style = System.Windows.Application.Current.Resources["TransitionPageStyle"] as System.Windows.Style;

            // The push channel is set up only until the user has been prompted once.
            if(!PushClient.IsPrompted())
            {
                setupPushNotifications();
            }

            if (!App.PressEngine.GetSettings().FirstUnreadNotificationHandled)
            {
                // The flag is set before the update returns, so the lookup happens once even if no
                // notification is found.
                App.PressEngine.GetSettings().FirstUnreadNotificationHandled = true;
                App.NotificationManager.Update(update => {
                    FirstUnreadNotification = null;
                    if ((update != null) && (update.NewNotifications.Count > 0)) {
                        FirstUnreadNotification = update.NewNotifications.First();
                        // Returns early if the push prompt has not happened yet; the channel
                        // callback in setupPushNotifications then shows it later.
                        DisplayFirstUnreadNotification();
                    }
                });
            }                  

            try
            {
                App.PressEngine.FeedLoadCompletedEvent += OnFeedLoaded;
                if (!App.PressEngine.GetSettings().WelcomeMessageShown)
                {
                    MessageBox.Show(AppResources.WelcomeMessage, AppResources.WelcomeMessageHeader,
                        MessageBoxButton.OK);
                    // MessageBox.Show blocks until dismissed, so the flag is saved only after the
                    // user has seen the message.
                    App.PressEngine.GetSettings().WelcomeMessageShown = true;
                }
                HandleLoadStateChanged();

                // Only back navigation after an article tap restores the list: first the saved
                // offset, then a layout pass, then the last viewed article is scrolled into view
                // through the container's mapping.
                if (e.NavigationMode == NavigationMode.Back && _scrollTarget != null)
                {
                    var sv = _scrollTarget.GetDescendantByType(typeof(ScrollViewer)) as ScrollViewer;
                    if (sv != null)
                    {
                        sv.ScrollToVerticalOffset(_scrollOffset);
                        UpdateLayout();
                    }

                    var listBox = _scrollTarget.GetDescendantByType(typeof(ListBox)) as ListBox;
                    if (listBox != null && ArticlePage.LastViewedArticle != null)
                    {
                        // Assumes the ListBox's DataContext is a VisualItemContainer; any other
                        // type throws and is caught.
                        var container = (VisualItemContainer)listBox.DataContext;
                        if (container != null)
                            listBox.ScrollIntoView(
                                container.MapToVisualItem(ArticlePage.LastViewedArticle));
                    }
                }
                // Cleared on every visit, so a later forward navigation does not restore a stale
                // offset.
                _scrollTarget = null;
                _scrollOffset = 0;

            }
            catch (Exception)
            {
            }

            string tabId;
            // A "tabId" query value such as "3" selects pivot index 3; it is parsed with
            // Convert.ToInt32 outside the try.
            if (NavigationContext.QueryString.TryGetValue("tabId", out tabId))
            {
                mainPivot.SelectedIndex = Convert.ToInt32(tabId);
            }
            base.OnNavigatedTo(e);
        }

        private void setupPushNotifications()
        {
            // Once the channel is open, any pending first notification is shown.
            PushClient.EnsureChannelOpen("Cytedex", () => { DisplayFirstUnreadNotification(); });
        }

        /// <summary>
        /// Needs both a finished push prompt and a pending notification; clearing the field
        /// afterwards means it is shown and marked read only once.
        /// </summary>
        private void DisplayFirstUnreadNotification()
        {
            if (!PushClient.IsPrompted())
            {
                return;
            }
            if (FirstUnreadNotification == null)
            {
                return;
            }
            NavigationService.NavigateToNotificationPage(FirstUnreadNotification.Uri);
            App.NotificationManager.SetNotificationRead(FirstUnreadNotification.Id);
            FirstUnreadNotification = null;
        }

        private void mainPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index outside 0 to 5 leaves an empty name.
            String sectionName = "";
            if (mainPivot.SelectedIndex == 0)
                sectionName = "Pääuutiset";
            else if (mainPivot.SelectedIndex == 1)
                sectionName = "KL NYT";
            else if (mainPivot.SelectedIndex == 2)
                sectionName = "Pörssi";
            else if (mainPivot.SelectedIndex == 3)
                sectionName = "Pörssikurssit";
            else if (mainPivot.SelectedIndex == 4)
                sectionName = "Päivän lehti";
            else if (mainPivot.SelectedIndex == 5)
                sectionName = "Muut";
            
            TrackerWrapper.ShowMainSectionEvent(sectionName);
            // Index 2 is reported to analytics under a different name than to the tracker.
            var sectionForAnalytics = mainPivot.SelectedIndex == 2 ? "Markkinat" : sectionName;
            analyticsJSControl.SendSpringEvent(sectionForAnalytics);
            // Loading priority moves to the new pivot's feed before the overlay state is
            // recomputed for it.
            PrioritizeLoadQueue();
            HandleLoadStateChanged();
        }

        // Article was selected on the main page. Open in the article page.
        private void headlineArticleList_ItemTapped(object sender, EventArgs e)
        {
            // The offset is saved before navigating so OnNavigatedTo can restore it on return.
            var sv = headlineArticleList.GetDescendantByType(typeof(ScrollViewer)) as ScrollViewer;
            if (sv != null)
            {
                _scrollTarget = headlineArticleList;
                _scrollOffset = sv.VerticalOffset;
            }

            ArticleList.ArticleListItemTappedEventArgs args = (ArticleList.ArticleListItemTappedEventArgs)e;
            NavigationService.NavigateToArticlePage(App.PressEngine.MainSection().Id, args.SelectedId, false, false);
        }

        private void latestArticleList_ItemTapped(object sender, EventArgs e)
        {
            var sv = latestArticleList.GetDescendantByType(typeof(ScrollViewer)) as ScrollViewer;
            if (sv != null)
            {
                _scrollTarget = latestArticleList;
                _scrollOffset = sv.VerticalOffset;
            }

            ArticleList.ArticleListItemTappedEventArgs args = (ArticleList.ArticleListItemTappedEventArgs)e;
            NavigationService.NavigateToArticlePage(App.PressEngine.LatestSection().Id, args.SelectedId, false, false);
        }

        private void latestArticleList_ButtonTapped(object sender, EventArgs e)
        {
            NavigationService.NavigateToAllLatestArticlesPage();
        }

        // Handler for Section selection in categoryList.
        private void categoryList_SelectedItemChanged(object sender, EventArgs e)
        {            
            // Navigate to a categorypage.
            TileListSelectedItemEventArgs args = (TileListSelectedItemEventArgs)e;
            // The "blog" tile opens the external browser instead of a section page.
            if (args.SelectedId == "blog")
            {
                WebBrowserTask webBrowserTask = new WebBrowserTask { Uri = new Uri("http://blog.newspaper.example") };
                webBrowserTask.Show();
                return;
            }
            // Assumes GetSection finds a section for every other tile id.
            Section section = App.PressEngine.GetSection(args.SelectedId);
            NavigationService.NavigateToSectionPage(section.Id);
        }

        // core commands refresh
        private void Refresh_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        // core commands info
        private void Info_Click(object sender, EventArgs e)
        {
            ((App)Application.Current).NavigateToInfo();
        }

        // core commands settings
        private void Settings_Click(object sender, EventArgs e)
        {
            ((App)Application.Current).NavigateToSettings();
        }

        private void Refresh()
        {
            try
            {
                var currentSectionId = CurrentFeedId();
                // A pivot with no mapped feed falls back to "paauutiset".
                App.PressEngine.LoadFeed(currentSectionId == null ? "paauutiset" : currentSectionId, true);
                HandleLoadStateChanged();
            }
            catch (Exception)
            {
            }
        }

        // Enable button when loading is ready,
        // disable when not
        private void UpdateRefreshButton()
        {
            try
            {
                (ApplicationBar.Buttons[2] as ApplicationBarIconButton).IsEnabled =
                    !App.PressEngine.IsLoading();
                
            }
            catch (Exception)
            {
            }
        }

        private void PrioritizeLoadQueue()
        {
            var sectionId = CurrentFeedId();
            // Pivots without a mapped feed leave the queue order untouched.
            if (sectionId != null)
            {
                App.PressEngine.PrioritizeLoadQueue(sectionId);
            }
        }

        private string CurrentFeedId()
        {
            String currentSectionId = null;
            // Returns null for any index outside 0 to 5.
            switch (mainPivot.SelectedIndex)
            {
                case 0: // Pääuutiset
                    currentSectionId = "paauutiset";
                    break;
                case 1: // KL NYT
                    currentSectionId = "uusimmat";
                    break;
                case 2: // Bors
                    currentSectionId = "finance";
                    break;
                case 3: // Pörssikurssit
                    currentSectionId = "stocklist";
                    break;
                case 4: // Paivan lehti
                    currentSectionId = "paivanlehti_etusivukuva";
                    break;
                case 5: // Muut
                    currentSectionId = "luetuimmat";
                    break;
            }
            return currentSectionId;
        }

        private void HandleLoadStateChanged()
        {            
            // The overlay shows only while the engine is loading, the visible pivot's feeds are
            // incomplete, and silent loading does not apply. For example, pivot 2 with a fully
            // loaded finance list stays uncovered during a refresh.
            if (App.PressEngine.IsLoading() && !IsVisibleFeedLoaded() && !NeedSilentLoading())
            {
                loadingOverlay.ShowOverlay();
            }
            else
            {
                loadingOverlay.HideOverlay();
            }
            UpdateRefreshButton();
        }

        private bool NeedSilentLoading()
        {
            // Silent loading applies only on the finance pivot, once its list already shows full
            // data.
            return mainPivot.SelectedIndex == 2 && financeList.IsFullyLoaded;
        }

        private bool IsVisibleFeedLoaded()
        {
            bool isFeedLoaded;
            // Pivot 2 waits on five feeds and pivot 3 on two; every other index counts as loaded,
            // so the overlay never shows there.
            switch (mainPivot.SelectedIndex)
            {
                case 0:
                    isFeedLoaded = App.PressEngine.IsFeedLoaded("paauutiset");
                    break;
                case 1:
                    isFeedLoaded = App.PressEngine.IsFeedLoaded("uusimmat");
                    break;
                case 2:
                    isFeedLoaded = App.PressEngine.IsFeedLoaded("finance") &&
                                   App.PressEngine.IsFeedLoaded("gainers") &&
                                   App.PressEngine.IsFeedLoaded("losers") &&
                                   App.PressEngine.IsFeedLoaded("popular") &&
                                   App.PressEngine.IsFeedLoaded("foreignindices");
                    break;
                case 3:
                    isFeedLoaded = App.PressEngine.IsFeedLoaded("stocklist")
                                   && App.PressEngine.IsFeedLoaded("ownlist");
                    break;
                default:
                    isFeedLoaded = true;
                    break;
            }
            return isFeedLoaded;
        }

        // App.FeedLoadCompletedEventHandler
        // Feed load completed.
        public void OnFeedLoaded(FeedLoadResult result)
        {
            try
            {
                // The overlay is re-evaluated after every feed; the daily paper image updates only
                // on an error-free load of its own feed.
                HandleLoadStateChanged();
                if (result.SectionId == "paivanlehti_etusivukuva" && result.Error == FeedLoadError.NoError)
                {
                    dailyPaperItem.setFrontPageImage();
                }
            }
            catch (Exception)
            {
            }
        }

        
        private void LoginMenu_Click(object sender, EventArgs e)
        {
            // Logging out clears cookies and reloads the current feed; the menu text follows
            // through the LoggedIn property change.
            if (SessionManager.Instance.LoggedIn)
            {
                SessionManager.Instance.ClearCookies();
                Refresh();
            }
            else
            {
                ((App)Application.Current).ShowLoginPage();
            }
        }
    }    
}
