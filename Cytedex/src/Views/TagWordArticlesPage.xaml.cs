/*
 * Lists the articles of one tag-word section through the engine's shared TagWordSection. On a new
 * navigation, OnNavigatedTo reads the section id and name from the query string, sets the decoded
 * title and asks the engine to load that section. After that, engine loading events and feed
 * completion drive the loading overlay. Login changes update the login/logout menu text, and
 * logging out clears cookies and reloads. Pressing back empties the shared section.
 */
using Cytedex.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PressEngine;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;

namespace Cytedex.Views
{
    public partial class TagWordArticlesPage : PhoneApplicationPage
    {
        public TagWordArticlesPage()
        {
            this.InitializeComponent();
            // The title stays empty unless a new navigation brings valid parameters.
            Title.Text = "";
            // Binds the list to the engine's section visual rather than to an article list held by
            // the page.
            this.articleList.DataContext = App.PressEngine.TagWordSectionVisual();
        }

        /// <summary>
        /// Handle initializing on navigating to this page.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // These handlers are added on every arrival and removed in OnNavigatedFrom, so each
            // visit holds only one subscription; the menu text catches up with the login state.
            App.PressEngine.FeedLoadCompletedEvent += OnFeedLoaded;
            App.PressEngine.IsLoadingChanged += UpdateLoadingOverlay;
            SessionManager.Instance.PropertyChanged += SessionManager_PropertyChanged;
            UpdateLoginMenuItemText();
            try
            {
                // Only a new navigation loads; coming back to the page, for example from an
                // article, keeps the articles already shown.
                if (e.NavigationMode == NavigationMode.New)
                {
                    string sectionId = NavigationContext.QueryString[NavigationServiceExtension.SectionParameters.ID];
                    string sectionName = NavigationContext.QueryString[NavigationServiceExtension.SectionParameters.NAME];
                    // Any exception, these two included, is caught below and ignored, which leaves
                    // the title empty and nothing loaded while the overlay update still runs.
                    if (string.IsNullOrWhiteSpace(sectionId))
                    {
                        throw new InvalidOperationException("Empty slug when opening extra section with name " + sectionName);
                    }
                    if (sectionName == null)
                    {
                        throw new InvalidOperationException("Null name when opening extra section with id " + sectionId);
                    }
                    // Only the title is URL-decoded; the engine, the tracker and analytics get the
                    // name exactly as it came in the query string.
                    Title.Text = HttpUtility.UrlDecode(sectionName);
                    App.PressEngine.LoadTagWordArticlesBySectionId(sectionId, sectionName);
                    TrackerWrapper.ShowSubSectionsEvent(sectionName);
                    analyticsJSControl.SendSpringEvent(new string[] { sectionName });
                }
            }
            catch (Exception)
            {
            }
            // Runs even after a failed load, so the overlay matches the engine state on every
            // arrival.
            UpdateLoadingOverlay();
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Remove event handlers attached on navigating to this page.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Undoes the three subscriptions made in OnNavigatedTo, so the page stops reacting
            // while it is not shown.
            App.PressEngine.IsLoadingChanged -= UpdateLoadingOverlay;
            App.PressEngine.FeedLoadCompletedEvent -= OnFeedLoaded;
            SessionManager.Instance.PropertyChanged -= SessionManager_PropertyChanged;
        }

        /// <summary>
        /// Clean up page when going back.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // Empties the engine's shared section, so whatever uses it next does not find this
            // section's articles, name or id.
            App.PressEngine.TagWordSection().Articles.Clear();  // Clear article list
            App.PressEngine.TagWordSection().Name = "";         // Clear section name
            App.PressEngine.TagWordSection().Id = "";           // Clear section ID
            this.articleList.DataContext = null;                // Reset data context

            base.OnBackKeyPress(e);
        }

        /// <summary>
        /// Handle navigating to article page.
        /// </summary>
        private void articleList_ItemTapped(object sender, EventArgs e)
        {
            // The event args are cast directly to ArticleListItemTappedEventArgs; the section id
            // comes from the shared section, not from this page's query string.
            var eventArgs = (ArticleList.ArticleListItemTappedEventArgs)e;
            this.NavigationService.NavigateToArticlePage(App.PressEngine.TagWordSection().Id, eventArgs.SelectedId, false, true);
        }

        /// <summary>
        /// Hides loading overlay once the feed is loaded.
        /// </summary>
        /// <param name="result"></param>
        public void OnFeedLoaded(FeedLoadResult result)
        {
            try
            {
                // Exceptions from the overlay update are swallowed, so none reaches the engine
                // that raised the event.
                this.UpdateLoadingOverlay();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Update loading overlay visibility.
        /// </summary>
        private void UpdateLoadingOverlay()
        {
            // The overlay hides when the engine is idle or when this section's feed is already
            // loaded, so loading of other feeds does not keep it up once this one is done.
            if (!App.PressEngine.IsLoading() || App.PressEngine.IsFeedLoaded(App.PressEngine.TagWordSection().Id))
            {
                this.loadingOverlay.HideOverlay();
            }
            else
            {
                this.loadingOverlay.ShowOverlay(true);
            }
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            try
            {
                // Reloads with the id and name held in the shared section, then syncs the overlay
                // to the new loading state.
                App.PressEngine.LoadTagWordArticlesBySectionId(App.PressEngine.TagWordSection().Id, App.PressEngine.TagWordSection().Name);
                UpdateLoadingOverlay();
            }
            catch (Exception)
            {

            }
        }

        void SessionManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("LoggedIn"))
            {
                UpdateLoginMenuItemText();
            }
        }

        private void UpdateLoginMenuItemText()
        {
            // The first application bar menu item must be the login/logout entry; the direct cast
            // throws if it is not an ApplicationBarMenuItem.
            ApplicationBarMenuItem loginLogoutMenuItem = (ApplicationBarMenuItem)ApplicationBar.MenuItems[0];
            loginLogoutMenuItem.Text = SessionManager.Instance.LoggedIn ? AppResources.MenuItemLogoutText : AppResources.MenuItemLoginText;
        }

        /// <summary>
        /// Click handling for login/logout menu item.
        /// </summary>
        private void LoginMenu_Click(object sender, EventArgs e)
        {
            if (SessionManager.Instance.LoggedIn) // Logout
            {
                // The reload comes after the cookies are cleared, so it runs with the logged-out
                // session state.
                SessionManager.Instance.ClearCookies();
                Refresh();
            }
            else // Try login
            {
                (App.Current as App).ShowLoginPage();
            }
        }
    }
}
