/*
 * Drives the app through one shared phone host, TestPhone.Phone, with text commands such as
 * "open", "tap", "show" and "appbar", and asserts on the screen text that each command returns.
 * Reads of the app's engine, lists and controls go through phone.OnUi so that they run on the UI
 * thread. Most tests first open the main page with MainPage, then compare the engine's visual
 * items, or TestBackend's articles, with the rows that the page shows and the page or task that a
 * tap opens. The launch test reads TestPhone.LaunchScreen, the screen captured at launch, not the
 * phone's current screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Cytedex;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using PhoneHost;
using PressEngine;
using Xunit;

namespace Cytedex.Tests
{
    /// <summary>
    /// The app's launch and main page jobs, run through the phone host as a user would.
    /// </summary>
    public class AppJobsTests
    {
        /// <summary>
        /// Opens the main page and returns the phone, so a test starts on the main page whatever
        /// page an earlier test left shown.
        /// </summary>
        private static Phone MainPage()
        {
            Phone phone = TestPhone.Phone;
            phone.Do("open /Views/MainPage.xaml");
            return phone;
        }

        /// <summary>
        /// Copies the container's Items into a new list on the UI thread, so that the counts and
        /// indexes below work on that copy.
        /// </summary>
        private static List<VisualItem> Rows(VisualItemContainer container)
        {
            return TestPhone.Phone.OnUi(() => container.Items.ToList());
        }

        [Fact]
        public void LaunchOpensTheMainPageWithItsFeedSettingsTrackersAgentAndFirstRunMessages()
        {
            Phone phone = TestPhone.Phone;

            Assert.StartsWith("page /Views/MainPage.xaml (MainPage)", TestPhone.LaunchScreen);
            Assert.Contains("shown: message \"" + AppResources.WelcomeMessageHeader + "\" \"" + AppResources.WelcomeMessage + "\"", TestPhone.LaunchScreen);
            Assert.Contains("shown: message \"" + AppResources.PushNotifications + "\" \"" + AppResources.PushNotificationQuestion + "\"", TestPhone.LaunchScreen);
            // The main feed, paauutiset, is loaded by the time launch ends.
            Assert.True(phone.OnUi(() => App.PressEngine.IsFeedLoaded("paauutiset")));
            Assert.IsType<Settings>(Application.Current.Resources["settings"]);
            Assert.IsType<PeriodicTask>(ScheduledActionService.Find("LiveTileAgent"));
            Assert.Contains(FlurryWP8SDK.Api.Calls, c => c.StartsWith("StartSession"));
        }

        [Fact]
        public void HeadlinesListTheMainFeedAndAnItemTapOpensItsArticle()
        {
            Phone phone = MainPage();
            List<VisualItem> rows = Rows(App.PressEngine.MainSectionVisual());
            int articles = TestBackend.Server.ArticlesOf("paauutiset").Count();

            Assert.Contains("headlineArticleList: ArticleList Visibility=Visible IsEnabled=True Items=" + rows.Count, phone.Do("show"));
            // Only rows with an Article count, as other rows such as news boxes are not articles;
            // the backend's article count for paauutiset must match them alone.
            Assert.Equal(articles, rows.Count(r => r.Article != null));
            // With articles shown, the empty-list text stays collapsed.
            Assert.Contains("noHeadlineArticlesText: TextBlock Text=\"Ei uutisia.\" Visibility=Collapsed", phone.Screen());

            // A shown news box follows its item when the item changes.
            string source = rows.First(r => r.NewsBox != null).NewsBox.Source + "?day=2";
            var root = phone.OnUi(() => (System.Windows.Controls.Grid)phone.Page.FindName("LayoutRoot"));
            var control = phone.OnUi(() => new Cytedex.Views.NewsBoxControl());
            var browser = phone.OnUi(() => { root.Children.Add(control); return (Microsoft.Phone.Controls.WebBrowser)control.FindName("WebBrowser"); });
            phone.OnUi(() => control.DataContext = new NewsBox { Source = source });
            // Polls up to 50 times at 100 ms, about five seconds in all, because the browser's
            // Source may be set after the DataContext change rather than at once.
            for (int i = 0; i < 50 && phone.OnUi(() => browser.Source) == null; i++) System.Threading.Thread.Sleep(100);
            Assert.Equal(source, phone.OnUi(() => browser.Source?.ToString()));
            // Takes the control out again so that the page keeps only its own elements.
            phone.OnUi(() => root.Children.Remove(control));

            // The first article row that is not a flash item; its row index is the list index that
            // the tap command takes.
            int first = rows.FindIndex(r => r.Article != null && !r.Article.Flash);
            Assert.StartsWith("page /Views/ArticlePage.xaml?sectionId=paauutiset&articleId=" + rows[first].Article.Id + "&", phone.Do("tap headlineArticleList " + first));
        }

        [Fact]
        public void LatestIsCappedAndItsListButtonOpensAllLatestArticles()
        {
            Phone phone = MainPage();
            List<VisualItem> rows = Rows(App.PressEngine.LatestSectionMainPageVisual());

            // The capped latest list ends with its list button, so tapping the last index opens
            // the page of all latest articles.
            Assert.NotNull(rows.Last().ListButton);
            Assert.StartsWith("page /Views/KLNytArticlesPage.xaml", phone.Do("tap latestArticleList " + (rows.Count - 1)));
        }

        [Fact]
        public void ACategoryTileOpensItsSectionPageAndTheBlogTileTheBrowser()
        {
            Phone phone = MainPage();
            List<Section> sections = phone.OnUi(() => App.PressEngine.SectionsForCategoriesPage().ToList());
            // Any section but blog opens a section page; the blog tile launches the browser, as
            // checked below.
            int section = sections.FindIndex(s => s.Id != "blog");

            Assert.StartsWith("page /Views/SectionsPage.xaml?section=" + sections[section].Id, phone.Do("tap categoryList " + section));

            // Reopens the main page, because the first tap left the phone on the section page.
            MainPage();
            Assert.Contains("shown: WebBrowserTask http://blog.newspaper.example/", phone.Do("tap categoryList " + sections.FindIndex(s => s.Id == "blog")));
        }

        [Fact]
        public void RefreshReloadsTheFeedWithTheButtonDisabledWhileLoading()
        {
            Phone phone = MainPage();
            var states = new List<bool>();
            // Records the enabled state of the app bar button at index 2 each time
            // IsLoadingChanged fires.
            Action record = () => states.Add(((ApplicationBarIconButton)phone.Page.ApplicationBar.Buttons[2]).IsEnabled);
            phone.OnUi(() => App.PressEngine.IsLoadingChanged += record);
            try
            {
                phone.Do("appbar päivitä");
            }
            finally
            {
                // Removed in finally, so the handler stops recording even when the command throws.
                phone.OnUi(() => App.PressEngine.IsLoadingChanged -= record);
            }

            // Two changes: disabled when loading starts, enabled again when it ends.
            Assert.Equal(new[] { false, true }, states);
        }

        [Fact]
        public void InfoPageShowsTheVersionAndOpensFeedbackMailTermsAndPrivacy()
        {
            Phone phone = TestPhone.Phone;

            Assert.Contains("Version: TextBlock Text=\"" + AppResources.AppVersion + "\"", phone.Do("open /Views/InfoPage.xaml"));
            Assert.Contains("shown: EmailComposeTask " + AppResources.InfoEmail, phone.Do("tap Email"));
            Assert.Contains("shown: WebBrowserTask " + new Uri(AppResources.InfoOnlineContentTermsUrl), phone.Do("tap OnlineContentTerms"));
            Assert.Contains("shown: WebBrowserTask " + new Uri(AppResources.InfoOnlineContentPrivacyUrl), phone.Do("tap OnlineContentPrivacy"));
        }
    }
}
