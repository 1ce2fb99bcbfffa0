/*
 * Shows one day's paper as a pivot of sections bound to the engine's current-paper section
 * collection, and opens an article when an item in a section list is tapped. Arriving loads the
 * paper named by the paperId query value and subscribes to feed-load results. Leaving unsubscribes
 * and caches the tapped list's scroll offset, which a later back navigation restores. Results for
 * the daily-paper feed drive a loading overlay and a failure control. When that control's web
 * content reaches the login form, the page hands off to the login page. Pivot selection changes
 * mark sections as displayed and send tracking events.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PressEngine;
using System.Collections.ObjectModel;
using Cytedex.Utils;


namespace Cytedex.Views
{
    public partial class DailyPaperPage : PhoneApplicationPage
    {
        /// <summary>
        /// Regular expression registered with the failure control; navigations that match it raise
        /// ManagedUriNavigation instead of loading inside the control.
        /// </summary>
        private const string LOGIN_URL_REGEX = @".*/5/i/mobiili/kl_mobiili/login/form/?";
        private double _scrollOffsetCache;
        /// <summary>
        /// The list whose item was tapped last. The tap handler sets it, OnNavigatedFrom reads its
        /// offset, and the next arrival clears it.
        /// </summary>
        private ArticleList _scrollTarget;

        public DailyPaperPage()
        {
            InitializeComponent();
            // Bound again in OnNavigatedTo, after setCurrentPaper may have changed the current
            // paper.
            this.sectionsPivot.ItemsSource = App.PressEngine.CurrentPaperSectionsVisual;

            LoadingFailedControl.AddManagedUri(LOGIN_URL_REGEX);
            LoadingFailedControl.ManagedUriNavigation += LoadingFailedControl_ManagedUriNavigation;
        }

        void LoadingFailedControl_ManagedUriNavigation(WebContentControl.UriEventArgs args)
        {
            // Opens the login form with this page's own URI as the page to reach after a
            // successful login, so the user comes back to the daily paper.
            this.NavigationService.Navigate(
                LoginPage.NavigationUri("http://app.newsdaily.example/5/i/mobiili/kl_mobiili/login/form",
                this.NavigationService.Source.ToString()));
        }


        // BarButton Click functions 
        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
        }

        // article clicks for openeing articlelist content
        private void articleList_ItemTapped(object sender, EventArgs e)
        {
            // Kept so OnNavigatedFrom can read this list's scroll offset and a back navigation can
            // restore it.
            _scrollTarget = (ArticleList)sender;

            ArticleList.ArticleListItemTappedEventArgs itemTappedEventArgs = (ArticleList.ArticleListItemTappedEventArgs)e;
            ObservableCollection<PressEngine.VisualItemContainer> containers =
                this.sectionsPivot.ItemsSource as ObservableCollection<PressEngine.VisualItemContainer>;
            // The pivot's selected index picks the section out of its item source, so that source
            // must be an ObservableCollection of VisualItemContainer for the cast to yield a
            // collection.
            PressEngine.Section section = containers.ElementAt(this.sectionsPivot.SelectedIndex).Section;

            NavigationService.NavigateToArticlePage(section.Id, itemTappedEventArgs.SelectedId, true);
        }        

        // Track page indicators with AT&T
        private void dailyPaperPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Exceptions from the casts or the tracking calls are swallowed so that a selection
            // change does not propagate errors out of the handler.
            try
            {
                // onafocus
                if (e.AddedItems.Count > 0)
                {
                    PressEngine.VisualItemContainer svi = e.AddedItems[0] as PressEngine.VisualItemContainer;
                    // Only the first added item is marked as displayed, while every removed item
                    // is unmarked.
                    svi.SelectedForDisplay(true);
                }

                // onablur
                if (e.RemovedItems.Count > 0)
                {
                    for (int i = 0; i < e.RemovedItems.Count; i++)
                    {
                        PressEngine.VisualItemContainer svi = e.RemovedItems[i] as PressEngine.VisualItemContainer;
                        svi.SelectedForDisplay(false);
                    }
                }


                // Tracking reads the pivot's current selection rather than the added item.
                PressEngine.VisualItemContainer sectionVI = this.sectionsPivot.SelectedItem as PressEngine.VisualItemContainer;
                PressEngine.Section selectedSection = sectionVI.Section;
                
                // track with At&t Adroit
                TrackerWrapper.ShowDailyPaperSectionEvent(selectedSection.Name);

                // track with Springvalo
                analyticsJSControl.SendSpringEvent("Päivän lehti", selectedSection.Name);
            }
            catch (Exception)
            { }
        }

        // Pivot Refresh
        private void Refresh_Click(object sender, EventArgs e)
        {

        }

        protected void FlickEventHandler(object sender, FlickEventArgs args)
        {
            // Flicks cycle through sections with wraparound. With 5 sections, a left flick at
            // index 4 goes to 0, and a flick in any other direction at index 0 goes to 4; every
            // direction other than LEFT counts as backward.
            if (args.Direction == FlickEventArgs.FlickDirection.LEFT)
            {
                if (sectionsPivot.SelectedIndex + 1 < sectionsPivot.Items.Count)
                {
                    sectionsPivot.SelectedIndex++;
                }
                else
                {
                    sectionsPivot.SelectedIndex = 0;
                }
            }
            else
            {
                if (sectionsPivot.SelectedIndex > 0)
                {
                    sectionsPivot.SelectedIndex--;
                }
                else
                {
                    sectionsPivot.SelectedIndex = sectionsPivot.Items.Count - 1;
                }
            }
        }


        /* Override OnNavigatedTo for query */
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            App.PressEngine.FeedLoadCompletedEvent += OnFeedLoaded;

            String date = "";
            // date stays empty when paperId is absent, and that empty value is still passed to the
            // engine below.
            if (NavigationContext.QueryString.ContainsKey("paperId"))
            {
                date = NavigationContext.QueryString["paperId"];
            }
            // Only a fresh navigation switches the paper. On Back the engine keeps whichever paper
            // is current, so returning from an article shows the same paper.
            if (e.NavigationMode == NavigationMode.New)
            {
                App.PressEngine.setCurrentPaper(date);
            }

            this.sectionsPivot.ItemsSource = App.PressEngine.CurrentPaperSectionsVisual;


            // The date text is recomputed on every arrival, including back navigations.
            this.Date.Text = App.PressEngine.DailyPaperDate(date);

            try
            {
                // Restoring happens only when returning after a tap on this page. The offset is
                // applied first, UpdateLayout lets it take effect, and then the list scrolls the
                // item mapped from the last viewed article into view.
                if (e.NavigationMode == NavigationMode.Back && _scrollTarget != null)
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

                // Cleared so that a later back navigation without a new tap does not restore a
                // stale list.
                _scrollTarget = null;
            }
            catch (Exception)
            {
            }
            base.OnNavigatedTo(e);
            // Called after base so the overlay and the failure control match the load state at
            // arrival.
            UpdateLoadingOverlay();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Pairs with the subscription in OnNavigatedTo; without it, every visit would add
            // another handler.
            App.PressEngine.FeedLoadCompletedEvent -= OnFeedLoaded;

            // Cache the scroll offset in the ArticleList
            ScrollViewer sv = ElementFinder.GetDescendantByType(_scrollTarget, typeof(ScrollViewer)) as ScrollViewer;
            // Read when leaving the page and restored on return; it stays 0 when no ScrollViewer
            // is found under the tapped list.
            _scrollOffsetCache = sv != null ? sv.VerticalOffset : 0;

            base.OnNavigatedFrom(e);
        }

        private void UpdateLoadingOverlay()
        {
            // Only the fixed daily-paper feed id decides the loading state here, not the selected
            // section.
            bool isLoading = !App.PressEngine.IsFeedLoaded("paivanlehti");

            if (isLoading)
            {
                loadingOverlay.ShowOverlay(true);
                // While loading, the failure control keeps whatever visibility it had.
                return;
            }

            loadingOverlay.HideOverlay();

            // Once loaded, an empty section collection is what makes the failure control visible.
            if (App.PressEngine.CurrentPaperSectionsVisual.Count == 0)
            {
                LoadingFailedControl.Visibility = Visibility.Visible;
            }
            else
            {
                LoadingFailedControl.Visibility = Visibility.Collapsed;
            }
        }

        public void OnFeedLoaded(FeedLoadResult result)
        {
            if (result.SectionId.Equals("paivanlehti"))
            {
                // Error 402 puts the result's ErrorData into the failure control, any other
                // nonzero error puts the generic network-error text there, and 0 leaves the
                // content unchanged. Content is set before UpdateLoadingOverlay so it is in place
                // when the control becomes visible.
                if (result.Error == 402)
                {
                    LoadingFailedControl.BrowserContent = result.ErrorData;
                }
                else if (result.Error != 0)
                {
                    LoadingFailedControl.BrowserContent = AppResources.NetworkErrorDailyPaper;
                }

                try
                {
                    UpdateLoadingOverlay();
                }
                catch (Exception)
                { }
            }
        }
    }
}
