/*
 * Page listing the latest articles, bound to the engine's LatestSectionAllVisual collection. While
 * the page is shown, it listens to the engine's loading and feed-completed events and to the
 * session's LoggedIn change. Each of these signals re-evaluates either the loading overlay or the
 * login menu text. The list's bottom button grows the collection and requests more articles after
 * the last shown id, and the app bar either refreshes the feed or toggles login.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using System.Windows.Controls;
using PressEngine;
using System.ComponentModel;
using Microsoft.Phone.Shell;
using Cytedex.Utils;

namespace Cytedex.Views
{
    public partial class KLNytArticlesPage : PhoneApplicationPage
    {
        /// <summary>
        /// Each load-more tap requests 11 articles after the last id but raises MaxArticleItems by
        /// 10, for example from 20 to 30.
        /// </summary>
        const int LOAD_MORE_ARTICLES_COUNT = 11;
        const int ADD_MORE_ARTICLES_TO_COLLECTION_COUNT = 10;

        public KLNytArticlesPage()
        {
            InitializeComponent();

            App.PressEngine.LatestSectionAllVisual().ListButtonToBottom(AppResources.ArticlesLatestKLNytPageListButton);
            articleList.DataContext = App.PressEngine.LatestSectionAllVisual();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The engine and session handlers are added on every arrival and removed in
            // OnNavigatedFrom, keeping one subscription at a time.
            App.PressEngine.FeedLoadCompletedEvent += OnFeedLoaded;
            App.PressEngine.IsLoadingChanged += UpdateLoadingOverlay;
            SessionManager.Instance.PropertyChanged += SessionManager_PropertyChanged;
            UpdateLoginMenuItemText();

            try
            {
                // Analytics are sent only on a fresh navigation, not when returning to the page.
                // Any failure in them is swallowed, so the page still finishes arriving.
                if (e.NavigationMode == NavigationMode.New)
                {
                    TrackerWrapper.ShowSubSectionsEvent("KL NYT");
                    analyticsJSControl.SendSpringEvent(new string[] { "KL NYT" });
                }
            }
            catch (System.Exception)
            {
            	
            }

            // Called immediately so the overlay matches an engine load that is already in progress
            // on arrival.
            UpdateLoadingOverlay();

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            App.PressEngine.IsLoadingChanged -= UpdateLoadingOverlay;
            App.PressEngine.FeedLoadCompletedEvent -= OnFeedLoaded;

            SessionManager.Instance.PropertyChanged -= SessionManager_PropertyChanged;
        }

        private void articleList_ItemTapped(object sender, EventArgs e)
        {
            var tapEvent = e as ArticleList.ArticleListItemTappedEventArgs;

            NavigationServiceExtension.NavigateToArticlePage(NavigationService, App.PressEngine.LatestSection().Id,
                tapEvent.SelectedId, false, false);
        }

        private void articleList_ListButtonTapped(object sender, EventArgs e)
        {
            string lastId = App.PressEngine.LatestSectionAllVisual().LastArticleId;
            // A null last id leaves nothing to continue from, so neither the item limit nor a
            // request changes.
            if (lastId == null)
            {
                return;
            }
            App.PressEngine.LatestSectionAllVisual().MaxArticleItems += ADD_MORE_ARTICLES_TO_COLLECTION_COUNT;
            App.PressEngine.LoadMoreArticlesToLatestSectionAfterId(LOAD_MORE_ARTICLES_COUNT, lastId);

            UpdateLoadingOverlay();
            
        }

        public void OnFeedLoaded(PressEngine.FeedLoadResult result)
        {
            try
            {
                UpdateLoadingOverlay();
            }
            catch (Exception)
            {
            	
            }
        }

        /// <summary> 
        /// Näytä/piilota overlay artikkelien lätäyksen ajalta 
        /// </summary> 
        private void UpdateLoadingOverlay()
        {
            // The overlay shows only while the engine is loading and the latest feed isn't loaded
            // yet. Once that feed is loaded, later loads such as load-more run without the
            // overlay.
            if (App.PressEngine.IsLoading() && (!App.PressEngine.IsFeedLoaded(App.PressEngine.LatestSection().Id)))
            {
                loadingOverlay.ShowOverlay(true);
            }
            else
            {
                loadingOverlay.HideOverlay();
            }
        }

        private void Refresh_Click(System.Object sender, System.EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            try
            {
                // Reloads the feed named uusimmat through the engine, then updates the overlay for
                // the resulting loading state.
                App.PressEngine.LoadFeed("uusimmat",true);

                UpdateLoadingOverlay();
            }
            catch (System.Exception)
            {
            	
            }
        }
        private void SessionManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("LoggedIn"))
                UpdateLoginMenuItemText();
        }

        private void UpdateLoginMenuItemText()
        {
            // Assumes the first app bar menu item is the login item. Its text flips between the
            // logout and login resource strings.
            ApplicationBarMenuItem mi = (ApplicationBarMenuItem)ApplicationBar.MenuItems[0];
            mi.Text = SessionManager.Instance.LoggedIn
                ? AppResources.MenuItemLogoutText
                : AppResources.MenuItemLoginText;
        }

        private void LoginMenu_Click(System.Object sender, System.EventArgs e)
        {
            if (SessionManager.Instance.LoggedIn)
            {
                // Logging out clears the session cookies and then reloads the feed.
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
