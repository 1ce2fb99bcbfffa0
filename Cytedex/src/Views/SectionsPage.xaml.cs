/*
 * Shows the category sections as a pivot of article lists, loading feeds through the shared engine
 * and showing a loading overlay only while the selected section's feed is still pending. Arrival
 * subscribes to feed-load, loading-state and session changes, selects a section named by a
 * live-tile query value, and restores the scroll position of the list last tapped. Leaving undoes
 * those subscriptions and caches that position. The application bar pins or unpins the selected
 * section as a start tile, refreshes its feed, and toggles login and logout. Pressing back with an
 * empty journal opens the main page instead of leaving the app.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PressEngine;
using Cytedex.Utils;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Cytedex.Views
{
    public partial class SectionsPage : PhoneApplicationPage
    {
        private double _scrollOffsetCache;
        private ArticleList _scrollTarget;
        /// <summary>
        /// Set by OnBackKeyPress when it redirects to the main page; OnNavigatedFrom then removes a
        /// back entry.
        /// </summary>
        private bool _removeFromBackStack;

        public SectionsPage()
        {
            InitializeComponent();

            // Each pivot item must be a VisualItemContainer, because the handlers below cast
            // SelectedItem to it and read its Section.
            sectionsPivot.ItemsSource = App.PressEngine.SectionsForCategoriesPageVisual();

            // Needs the application bar to hold the login menu item at index 0 already in the
            // constructor.
            UpdateLoginMenuItemText();
        }

        private void UpdateLoginMenuItemText()
        {
            var loginMenu = (ApplicationBarMenuItem)this.ApplicationBar.MenuItems[0];
            // The text follows SessionManager.LoggedIn and is set again whenever that property
            // changes while the page is shown.
            loginMenu.Text = SessionManager.Instance.LoggedIn ? AppResources.MenuItemLogoutText : AppResources.MenuItemLoginText;
        }

        private void SessionManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("LoggedIn"))
            {
                UpdateLoginMenuItemText();
            }
        }

        // the method is called everytime the user arrives to this page
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Each subscription here has a matching removal in OnNavigatedFrom, so repeated visits
            // do not stack handlers.
            App.PressEngine.FeedLoadCompletedEvent += OnFeedLoaded;
            App.PressEngine.IsLoadingChanged += UpdateLoadingOverlay;

            SessionManager.Instance.PropertyChanged += SessionManager_PropertyChanged;
            UpdateLoginMenuItemText();

            try
            {// set selected section if coming from liveTile
                // Only a fresh navigation honours the section value. The loop selects the first
                // section whose Id matches and leaves the selection unchanged when none does; the
                // index found in the plain list is applied to the pivot, so both lists must share
                // one order.
                if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New && NavigationContext.QueryString.ContainsKey("section"))
                {
                    string sid = NavigationContext.QueryString["section"];
                    ObservableCollection<PressEngine.Section> sections = App.PressEngine.SectionsForCategoriesPage();
                    for (int i = 0; i < sections.Count; i++)
                    {
                        if (sections[i].Id == sid)
                        {
                            sectionsPivot.SelectedIndex = i;
                            break;
                        }
                    }
                }

                // Same sequence as in the daily paper page: the offset first, then a layout pass,
                // then the last viewed article is scrolled into view.
                if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back && _scrollTarget != null)
                {
                    // Restore the vertical scroll position in the ListView
                    ScrollViewer sv = ElementFinder.GetDescendantByType(_scrollTarget, typeof(ScrollViewer)) as ScrollViewer;
                    if (sv != null)
                    {
                        sv.ScrollToVerticalOffset(_scrollOffsetCache);
                        UpdateLayout();
                    }

                    ListBox listBox = ElementFinder.GetDescendantByType(_scrollTarget, typeof(ListBox)) as ListBox;
                    if (listBox != null && ArticlePage.LastViewedArticle != null)
                    {
                        // Scroll to the last visited article
                        VisualItemContainer svi = (VisualItemContainer)listBox.DataContext;
                        if (svi != null)
                        {
                            listBox.ScrollIntoView(svi.MapToVisualItem(ArticlePage.LastViewedArticle));
                        }
                    }

                }

                // Cleared so a later back arrival without a new tap restores nothing.
                _scrollTarget = null;
            }
            catch (Exception)
            { }

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            App.PressEngine.IsLoadingChanged -= UpdateLoadingOverlay;
            App.PressEngine.FeedLoadCompletedEvent -= OnFeedLoaded;

            // Cache the scroll offset in the ArticleList
            ScrollViewer sv = ElementFinder.GetDescendantByType(_scrollTarget, typeof(ScrollViewer)) as ScrollViewer;
            // Stays 0 when no ScrollViewer is found under the tapped list.
            _scrollOffsetCache = sv != null ? sv.VerticalOffset : 0;

            SessionManager.Instance.PropertyChanged -= SessionManager_PropertyChanged;

            if (_removeFromBackStack)
                NavigationService.RemoveBackEntry();

            base.OnNavigatedFrom(e);
        }


        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // When back entries exist, the default back navigation runs; only an empty journal is
            // redirected.
            if (!NavigationService.CanGoBack)
            {
                // If no back entries, show main page 
                // Skip the exit transition animation (TransitionPageStyle.Title.Inverted)
                this.Style = Application.Current.Resources["TransitionPageStyleInverted"] as Style;
                // Remove this page from back stack to return to app from main page, once it is
                // there (see OnNavigatedFrom)
                _removeFromBackStack = true;
                // Show main page
                var uri = new Uri("/Views/MainPage.xaml", UriKind.Relative);
                NavigationService.Navigate(uri);
                // Cancelling stops the default back action, which with an empty journal would
                // leave the app.
                e.Cancel = true;
            }

            base.OnBackKeyPress(e);
        }
 
        // track the pivot changes to support AT&T
        private void sectionsPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected section's feed is moved forward in the engine's load queue, and then
            // the overlay and application bar are recomputed for that section.
            PressEngine.VisualItemContainer svi = this.sectionsPivot.SelectedItem as PressEngine.VisualItemContainer;
            PressEngine.Section selectedSection = svi.Section;
            // track with Adroit
            TrackerWrapper.ShowSubSectionsEvent(selectedSection.Name);
            // track with Springvalo
            analyticsJSControl.SendSpringEvent(selectedSection.Name);
            // Prioritize loading currently selected section
            PrioritizeLoadQueue();
            // Update loading overlay and application bar
            UpdateLoadingOverlay();
        }

        // Article tapped!
        private void articleList_ItemTapped(object sender, EventArgs e)
        {
            _scrollTarget = (ArticleList)sender;

            ArticleList.ArticleListItemTappedEventArgs itemTappedEventArgs = (ArticleList.ArticleListItemTappedEventArgs)e;
            // The section is looked up by pivot index in the plain section list, not in the
            // pivot's own items. False is passed here where the daily paper page passes true.
            PressEngine.Section section = App.PressEngine.SectionsForCategoriesPage().ElementAt(this.sectionsPivot.SelectedIndex);
            NavigationService.NavigateToArticlePage(section.Id, itemTappedEventArgs.SelectedId, false);
        }

        // Pin secondary tile
        private void PinToStart_Click(object sender, EventArgs e)
        {
            try
            {
                PressEngine.VisualItemContainer sectionVI = this.sectionsPivot.SelectedItem as PressEngine.VisualItemContainer;

                // Pins the selected section when no tile exists for it and removes its tile
                // otherwise, then updates the button icon to the new state.
                if (!LiveTileCreator.LiveTileExists(sectionVI.Section))
                {
                    LiveTileCreator.AddSecondaryLiveTile(sectionVI.Section);
                }
                else
                {
                    LiveTileCreator.RemoveSecondaryLiveTile(sectionVI.Section);
                }
                this.UpdateApplicationBar();
            }
            catch (Exception)
            { }
        }

        // Pivot Refresh
        private void Refresh_Click(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            try
            {
                PressEngine.VisualItemContainer sectionVI = this.sectionsPivot.SelectedItem as PressEngine.VisualItemContainer;
                PressEngine.Section section = sectionVI.Section;
                // Reloads only the selected section's feed, then shows the overlay if that feed is
                // now pending.
                App.PressEngine.LoadFeed(section.Id, false);
                UpdateLoadingOverlay();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Button 0 shows pin or unpin depending on whether the selected section already has a
        /// tile, and button 1 is enabled only while the engine is not loading. Failures while
        /// setting the buttons are ignored.
        /// </summary>
        private void UpdateApplicationBar()
        {
            PressEngine.VisualItemContainer sectionVI = this.sectionsPivot.SelectedItem as PressEngine.VisualItemContainer;
            Uri iconUri;

            if (LiveTileCreator.LiveTileExists(sectionVI.Section))
            {
                // Set the unpin from start menu icon
                iconUri = new Uri("/Icons/appbar.pin.remove.rest.png", UriKind.Relative);
            }
            else
            {
                // Set pin to start menu icon
                iconUri = new Uri("/Icons/appbar.pin.rest.png", UriKind.Relative);
            }

            try
            {
                ((ApplicationBarIconButton)this.ApplicationBar.Buttons[0]).IconUri = iconUri;
                ((ApplicationBarIconButton)this.ApplicationBar.Buttons[1]).IsEnabled = !App.PressEngine.IsLoading();
            }
            catch (Exception)
            { }
        }

        private void PrioritizeLoadQueue()
        {
            PressEngine.VisualItemContainer sectionVI = this.sectionsPivot.SelectedItem as PressEngine.VisualItemContainer;
            PressEngine.Section section = sectionVI.Section;
            App.PressEngine.PrioritizeLoadQueue(section.Id);
        }

        /// <summary>
        /// The overlay shows only when the engine is loading and the selected section's feed is not
        /// yet loaded; if nothing is loading, or if this section is loaded while others load, it is
        /// hidden. The bar is refreshed as well, since loading state also drives button 1.
        /// </summary>
        private void UpdateLoadingOverlay()
        {
            PressEngine.VisualItemContainer sectionVI = this.sectionsPivot.SelectedItem as PressEngine.VisualItemContainer;
            PressEngine.Section section = sectionVI.Section;
            // Loading overlay is shown only in case the section being loaded is selected
            if (!App.PressEngine.IsLoading() || App.PressEngine.IsFeedLoaded(section.Id))
            {
                this.loadingOverlay.HideOverlay();
            }
            else
            {
                this.loadingOverlay.ShowOverlay(true);
            }

            UpdateApplicationBar();
        }


        // Pivot events

        public void OnFeedLoaded(FeedLoadResult result)
        {
            try
            {
                UpdateLoadingOverlay();
            }
            catch (Exception)
            { }
        }

        
        #region Login

        /// <summary>
        /// Logging out clears the session cookies and reloads the selected section's feed; logging
        /// in is handed to the application's ShowLoginPage.
        /// </summary>
        private void LoginMenu_Click(object sender, EventArgs e)
        {
            if (PressEngine.SessionManager.Instance.LoggedIn)
            {
                PressEngine.SessionManager.Instance.ClearCookies();
                this.Refresh();
            }
            else
            {
                ((App)Application.Current).ShowLoginPage();
            }
        }
        #endregion Login

    }
}
