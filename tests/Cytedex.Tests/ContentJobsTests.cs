/*
 * Drives the app's content pages inside the phone host and checks what each page shows and where
 * its taps, notifies and app bar buttons lead. Each test starts with Open, which empties the
 * record of launched objects and, unless asked to keep the session, the cookies, then navigates
 * and fails on any error text from the host. Launched collects everything the host reports through
 * PhoneScreen.Shown, so Last can return the most recent task, URI or launcher that a page started.
 * Controls are read on the UI thread, and Until polls a condition there before asserting it. All
 * tests share one phone and the engine behind App, so each one depends on Open to reset the state
 * it checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Cytedex;
using Cytedex.Views;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using PhoneHost;
using PressEngine;
using Xunit;

namespace Cytedex.Tests
{
    /// <summary>
    /// Jobs 4-6, 13-18 and 24: the content pages, through the app in the phone host.
    /// </summary>
    public class ContentJobsTests
    {
        /// <summary>
        /// Every object the host reports as shown, in order. It is guarded by a lock because the
        /// Shown handler writes to it while Open and Last clear and read it.
        /// </summary>
        private static readonly List<object> Launched = new List<object>();

        /// <summary>
        /// A static constructor runs once for the class, so the handler is attached a single time
        /// however many tests run, and it is never detached.
        /// </summary>
        static ContentJobsTests()
        {
            PhoneScreen.Shown += s => { lock (Launched) Launched.Add(s); };
        }

        /// <summary>
        /// With keepSession true the cookie clear is skipped, so a test can reopen a page with a
        /// login cookie it has just added, as the daily paper test does. The launched record is
        /// emptied first, so Last only sees what this navigation and the steps after it started.
        /// </summary>
        private static Phone Open(string uri, bool keepSession = false)
        {
            Phone phone = TestPhone.Phone;
            lock (Launched) Launched.Clear();
            if (!keepSession) phone.OnUi(() => SessionManager.Instance.ClearCookies());
            // The host answers "open" with text. Any "error" in that text fails the test before
            // the page is used.
            Assert.DoesNotContain("error", phone.Do("open " + uri));
            return phone;
        }

        /// <summary>
        /// Looks up a control by its XAML name. The cast goes through object, so any named element
        /// can be asked for, including app bar buttons.
        /// </summary>
        private static T Get<T>(Phone phone, string name)
        {
            Func<T> find = () => (T)(object)phone.Named(name);
            // Runs the lookup directly when the caller is already on the dispatcher thread, as
            // inside Until's conditions or OnUi lambdas, and otherwise hands it to OnUi. This lets
            // Get work from both places.
            return Deployment.Current.Dispatcher.CheckAccess() ? find() : phone.OnUi(find);
        }

        /// <summary>
        /// Returns the most recently shown object of type T, or null if none was shown since the
        /// last Open. For example, Last&lt;Uri&gt;() gives the URI a video click launched.
        /// </summary>
        private static T Last<T>()
        {
            lock (Launched) return Launched.OfType<T>().LastOrDefault();
        }

        private static void Until(Phone phone, Func<bool> done)
        {
            // Polls up to 100 times with a 100 ms sleep, about ten seconds, and evaluates the
            // condition on the UI thread each time. The final Assert checks the condition once
            // more, so a timeout fails the test instead of letting it continue.
            for (int i = 0; i < 100 && !phone.OnUi(done); i++) Thread.Sleep(100);
            Assert.True(phone.OnUi(done));
        }

        private static string PageUri(Phone phone)
        {
            // CurrentSource holds the navigated URI with its query string, which the login checks
            // compare exactly or by suffix.
            return phone.OnUi(() => phone.Frame.CurrentSource.ToString());
        }

        private static string StoredFile(string path)
        {
            // Reads a file the app wrote to isolated storage. FileMode.Open throws if the page has
            // not written the file yet.
            using (var reader = new StreamReader(IsolatedStorageFile.GetUserStoreForApplication().OpenFile(path, FileMode.Open, FileAccess.Read)))
                return reader.ReadToEnd();
        }

        /// <summary>The page script's click on the video that the app injected into the page; gives the injected media.</summary>
        private static string ClickVideo(Phone phone, WebBrowser browser, string id)
        {
            // Finds the latest injectVideo script call whose argument mentions the id and returns
            // that JSON argument. It is null until the app has injected the video into the page.
            Func<string> media = () => browser.InvokedScripts.LastOrDefault(s => s[0] == "injectVideo" && s[1].Contains(id))?[1];
            Until(phone, () => media() != null);
            string json = phone.OnUi(media);
            // Wraps the injected JSON as the data of a videoClicked event and raises it as a
            // script notify, so the app handles it the way it handles a click from the page.
            phone.OnUi(() => browser.RaiseScriptNotify("{\"event\":\"videoClicked\",\"data\":" + json + "}"));
            return json;
        }

        /// <summary>A tap on the first article of a section's list, as the phone draws it from the list template; gives its id.</summary>
        private static string TapFirstArticle(ArticleList list, VisualItemContainer container)
        {
            // The container is set as the list's context before the item is built from the
            // template, as the phone does when it draws the section.
            list.DataContext = container;
            // Depends on the list's markup: the ListBox must be the first child of LayoutRoot, or
            // this cast fails.
            var listBox = (ListBox)((Grid)list.FindName("LayoutRoot")).Children[0];
            var item = (FrameworkElement)listBox.ItemTemplate.LoadContent();
            // Items without an Article, such as news boxes, ads or list buttons, are skipped, so
            // the tap lands on the first real article.
            item.DataContext = container.Items.First(i => i.Article != null);
            item.RaiseTap();
            // The id is read back from the tapped item's context, so the caller can look for it in
            // the URI of the page that opens.
            return ((VisualItem)item.DataContext).Article.Id;
        }

        [Fact]
        public void FinancePivotShowsTheEngineFinanceDataAndItsTilesOpenStocks()
        {
            Phone phone = Open("/Views/MainPage.xaml?tabId=2");
            FinanceData data = App.PressEngine.FinanceData;
            // Waits until the grid has one child per finance item and at least one item exists, so
            // an empty feed cannot pass by matching zero children.
            Until(phone, () => Get<Grid>(phone, "FinanceGrid").Children.Count == data.FinanceItems.Count && data.FinanceItems.Count > 0);
            // Each panel must have exactly as many children as its engine list. The lists are
            // paired in the order gainers, losers, most active, foreign indices.
            Assert.Equal(new[] { data.Gainers.Count, data.Losers.Count, data.MostActive.Count, data.ForeignIndices.Count },
                new[] { "FinanceGainersPanel", "FinanceLosersPanel", "FinanceMostActivePanel", "FinanceForeignGrid" }.Select(n => phone.OnUi(() => Get<Panel>(phone, n).Children.Count)));
            Assert.NotNull(Get<Image>(phone, "FinanceChartImage").Source);
            // Finance grid entry 1 opens the stock page for OMXH25. Entry 0, tapped after going
            // back, instead switches the main pivot to index 3.
            Assert.Contains("StockPage.xaml?id=OMXH25", phone.Do("tap FinanceGrid 1"));
            phone.Do("back");
            phone.Do("tap FinanceGrid 0");
            Assert.Equal(3, Get<Pivot>(phone, "mainPivot").SelectedIndex);
        }

        [Fact]
        public void StockListPivotOpensStocksAndItsOwnListAsksToLogIn()
        {
            Phone phone = Open("/Views/MainPage.xaml?tabId=3");
            // The first stockList entry must open the stock page of the first OMX Helsinki stock.
            // TabHeader2 then shows the own list, which asks to log in because Open cleared the
            // cookies.
            Assert.Contains("StockPage.xaml?id=" + App.PressEngine.StockListData.OMXHelsinki[0].Id, phone.Do("tap stockList 0"));
            phone.Do("back");
            phone.Do("tap TabHeader2");
            Assert.Equal(Visibility.Visible, Get<TextBlock>(phone, "ownListLoginText").Visibility);
            Assert.Contains("(LoginPage)", phone.Do("tap ownListLoginText"));
        }

        [Fact]
        public void DailyPaperPivotShowsTodaysFrontPageAndOpensItsPaper()
        {
            Phone phone = Open("/Views/MainPage.xaml?tabId=4");
            // The shown date uses dd.MM.yyyy, while the paper id in the opened URI uses yyyyMMdd,
            // both for today.
            Assert.Equal(DateTime.Today.ToString("dd.MM.yyyy"), Get<TextBlock>(phone, "CurrentDailyPaperDate").Text);
            Until(phone, () => Get<Image>(phone, "FrontPageImage").Source != null);
            Assert.Contains("DailyPaperPage.xaml?paperId=" + DateTime.Today.ToString("yyyyMMdd"), phone.Do("tap FrontPageImage"));
        }

        [Fact]
        public void ArticlePageShowsTheArticleMovesSharesOpensTagsAndSendsPaidOnesToLogin()
        {
            // The first article of the section is used, so PrevButton starts disabled and
            // NextButton enabled.
            Section main = App.PressEngine.GetSection("yrittaminen");
            Article article = main.Articles[0];
            Phone phone = Open("/Views/ArticlePage.xaml?sectionId=" + main.Id + "&articleId=" + article.Id);
            var browser = Get<WebBrowser>(phone, "ArticleContentBrowser");
            // Waits until the browser holds exactly the stored Article.html, which shows the page
            // has both written and loaded the file.
            Until(phone, () => browser.SaveToString() == StoredFile("ArticleContent/Article.html"));
            string html = StoredFile("ArticleContent/Article.html");
            // The stored page must contain the HTML-encoded title as an h2 and the art-double pid
            // line, and the two font files must sit beside it in ArticleContent.
            Assert.Contains("<h2>" + Cytedex.Utils.HttpUtility.HtmlEncode(article.Title) + "</h2>", html);
            Assert.Contains("pid: 'art-double'", html);
            Assert.All(new[] { "guardiansans.ttf", "guardianegypt.ttf" }, f => Assert.True(IsolatedStorageFile.GetUserStoreForApplication().FileExists("ArticleContent/" + f)));
            // The indicator shows the section name in upper case.
            Assert.Equal(main.Name.ToUpper(), Get<TextBlock>(phone, "ArticleIndicator").Text);
            Assert.False(Get<ApplicationBarIconButton>(phone, "PrevButton").IsEnabled);
            Assert.True(Get<ApplicationBarIconButton>(phone, "NextButton").IsEnabled);

            // The jaa button must launch a ShareLinkTask for the article's story link. Seuraava
            // then moves to the second article, after which PrevButton becomes enabled.
            phone.Do("appbar jaa");
            Assert.Equal(article.StoryLink, Last<ShareLinkTask>().LinkUri.ToString());
            phone.Do("appbar seuraava");
            Until(phone, () => ((ArticlePage)phone.Page).getCurrentArticleId() == main.Articles[1].Id && Get<ApplicationBarIconButton>(phone, "PrevButton").IsEnabled);

            // A tagWordClicked notify carrying a Slug and a Name must lead to the tag word page,
            // with the slug as sectionId and the name as sectionName.
            phone.OnUi(() => browser.RaiseScriptNotify("{\"event\":\"tagWordClicked\",\"data\":{\"Slug\":\"korot\",\"Name\":\"Korot\"}}"));
            Assert.Contains("TagWordArticlesPage.xaml?sectionId=korot&sectionName=Korot", phone.Do("show"));

            // Without cookies, article 1003 must redirect to LoginPage. The redirect carries the
            // escaped login form URL and, as onSuccessPage, this same article page.
            phone = Open("/Views/ArticlePage.xaml?sectionId=paauutiset&articleId=1003");
            Until(phone, () => phone.Page is LoginPage);
            Assert.Equal("/Views/LoginPage.xaml?webUrl=" + Uri.EscapeDataString("http://app.newsdaily.example/5/i/mobiili/kl_mobiili/login/form")
                + "&onSuccessPage=" + Uri.EscapeDataString("/Views/ArticlePage.xaml?sectionId=paauutiset&articleId=1003"), PageUri(phone));
            // The story text the backend holds for 1003 must not have been written into the stored
            // page.
            string paid = (string)TestBackend.Server.Articles.First(a => (int)a["id"] == 1003)["story"];
            Assert.DoesNotContain(paid, StoredFile("ArticleContent/Article.html"));
        }

        [Fact]
        public void ArticleVideosOfBothKindsBuildTheirMediaAndReachTheirPlayers()
        {
            Phone phone = Open("/Views/ArticlePage.xaml?sectionId=paauutiset&articleId=1002");
            var browser = Get<WebBrowser>(phone, "ArticleContentBrowser");
            // Article 1002's youtube video must be injected with its type and MediaId, and
            // clicking it must launch the vnd.youtube URI for that id.
            Assert.Contains("\"Type\":\"youtube\",\"MediaId\":\"yt-abc123\"", ClickVideo(phone, browser, "yt-abc123"));
            Assert.Equal("vnd.youtube:yt-abc123", Last<Uri>().ToString());

            phone = Open("/Views/ArticlePage.xaml?sectionId=paauutiset&articleId=1001");
            // Article 1001's arkena video carries a thumbnail. After the click, Until waits for
            // the MediaPlayerLauncher, whose media must be the mp4 for the id, and the backend
            // must record a view of the video.
            Assert.Contains("\"Type\":\"arkena\",\"MediaId\":\"arkena-777\",\"Thumbnail\":\"http://media.example/arkena-777.jpg\"",
                ClickVideo(phone, Get<WebBrowser>(phone, "ArticleContentBrowser"), "arkena-777"));
            Until(phone, () => Last<MediaPlayerLauncher>() != null);
            Assert.Equal("http://media.example/arkena-777.mp4", Last<MediaPlayerLauncher>().Media.ToString());
            Assert.Contains("arkena-777", TestBackend.Server.VideoViews);
        }

        [Fact]
        public void SectionsPageSelectsItsSectionOpensArticlesPinsAndGoesBackToMain()
        {
            Phone phone = Open("/Views/SectionsPage.xaml?section=yrittaminen");
            var sections = App.PressEngine.SectionsForCategoriesPage();
            var pivot = Get<Pivot>(phone, "sectionsPivot");
            // The pivot's selected index, looked up in the engine's categories-page list, must be
            // the section named in the query.
            Assert.Equal("yrittaminen", sections[phone.OnUi(() => pivot.SelectedIndex)].Id);

            // Kiinnitä toggles the pin: the first press adds a tile with the section's URI and
            // name, and the second press removes it.
            phone.Do("appbar kiinnitä");
            Assert.Contains("tile /Views/SectionsPage.xaml?section=yrittaminen: Yrittäminen", phone.Do("tiles"));
            phone.Do("appbar kiinnitä");
            Assert.DoesNotContain("section=yrittaminen", phone.Do("tiles"));

            // Counts completed loads of this section around one päivitä press; exactly one reload
            // is expected. The handler is attached and detached on the UI thread so that it covers
            // only that press.
            int loads = 0;
            // Only yrittaminen results add 1, so other feeds that finish in the meantime leave the
            // count alone.
            FeedLoadCompleted counted = r => loads += r.SectionId == "yrittaminen" ? 1 : 0;
            phone.OnUi(() => App.PressEngine.FeedLoadCompletedEvent += counted);
            phone.Do("appbar päivitä");
            phone.OnUi(() => App.PressEngine.FeedLoadCompletedEvent -= counted);
            Assert.Equal(1, loads);

            // Builds the pivot's ArticleList from its item template and taps the first article of
            // the selected section.
            string articleId = phone.OnUi(() => TapFirstArticle((ArticleList)pivot.ItemTemplate.LoadContent(), (VisualItemContainer)pivot.SelectedItem));
            Assert.Contains("ArticlePage.xaml?sectionId=yrittaminen&articleId=" + articleId, phone.Do("show"));
            phone.Do("back");
            // Empties the back stack. The next back from the section page must then go to
            // MainPage, and afterwards no back entry is left.
            phone.OnUi(() => { while (phone.Frame.CanGoBack) phone.Frame.RemoveBackEntry(); });
            Assert.Contains("(MainPage)", phone.Do("back"));
            Assert.False(phone.OnUi(() => phone.Frame.CanGoBack));
        }

        [Fact]
        public void KLNytPageLoadsMoreAfterTheLastArticle()
        {
            Phone phone = Open("/Views/KLNytArticlesPage.xaml");
            VisualItemContainer all = App.PressEngine.LatestSectionAllVisual();
            int shown = all.Items.Count;
            // The full latest list ends with a list button. Tapping that last item loads more, so
            // the item count must grow.
            Assert.NotNull(all.Items.Last().ListButton);
            phone.Do("tap articleList " + (shown - 1));
            Until(phone, () => all.Items.Count > shown);
            // After loading more, the engine's latest section must hold every uusimmat article the
            // backend has, in the same order.
            Assert.Equal(TestBackend.Server.ArticlesOf("uusimmat").Select(a => a["id"].ToString()), App.PressEngine.LatestSection().Articles.Select(a => a.Id));
            Assert.NotNull(all.Items.Last().ListButton);
            // The main page's latest list stays capped.
            VisualItemContainer main = App.PressEngine.LatestSectionMainPageVisual();
            // The main-page variant keeps exactly MaxArticleItems article items and still ends
            // with a list button.
            Assert.Equal(main.MaxArticleItems, main.Items.Count(i => i.Article != null));
            Assert.NotNull(main.Items.Last().ListButton);
        }

        [Fact]
        public void TagWordPageShowsTheTagsArticlesAndBackClearsThem()
        {
            Phone phone = Open("/Views/TagWordArticlesPage.xaml?sectionId=korot&sectionName=Korot");
            Assert.Equal("Korot", Get<TextBlock>(phone, "Title").Text);
            var list = Get<ArticleList>(phone, "articleList");
            // The list must hold one article item for each backend article whose categories
            // include the slug korot.
            Assert.Equal(TestBackend.Server.Articles.Count(a => a["categories"].AsArray().Any(c => (string)c["slug"] == "korot")),
                phone.OnUi(() => ((VisualItemContainer)list.DataContext).Items.Count(i => i.Article != null)));
            // Going back must empty the engine's tag word section and clear the list's data
            // context.
            phone.Do("back");
            Assert.Empty(App.PressEngine.TagWordSection().Articles);
            Assert.Null(phone.OnUi(() => list.DataContext));
        }

        [Fact]
        public void DailyPaperPageShowsTheUnpaidPageWithLoginOrTheSubscribersSectionsThatFlickAround()
        {
            string today = DateTime.Today.ToString("yyyyMMdd");
            Phone phone = Open("/Views/DailyPaperPage.xaml?paperId=" + today);
            // Without cookies, today's paper must show LoadingFailedControl, whose browser content
            // must include "vain tilaajille".
            Until(phone, () => Get<WebContentControl>(phone, "LoadingFailedControl").Visibility == Visibility.Visible);
            var failed = phone.OnUi(() => (WebBrowser)Get<WebContentControl>(phone, "LoadingFailedControl").FindName("Browser"));
            Until(phone, () => (failed.SaveToString() ?? "").Contains("vain tilaajille"));
            // Following the login form link must lead to a login URI whose onSuccessPage is this
            // paper page.
            phone.Do("follow http://app.newsdaily.example/5/i/mobiili/kl_mobiili/login/form");
            Assert.EndsWith("&onSuccessPage=" + Uri.EscapeDataString("/Views/DailyPaperPage.xaml?paperId=" + today), PageUri(phone));

            // Adds a cookie under the backend's session cookie name with value content-jobs and
            // marks that session as a subscriber. The finally block clears the cookies even when
            // an assertion fails, so later tests start logged out.
            phone.OnUi(() => SessionManager.Instance.AddCookies(new CookieCollection { new Cookie(Backend.BackendServer.SessionCookie, "content-jobs", "/", "app.newsdesk.example") }));
            TestBackend.Server.MarkSubscriber("content-jobs");
            try
            {
                string yesterday = DateTime.Today.AddDays(-1).ToString("yyyyMMdd");
                // Opens yesterday's paper with keepSession true, so the subscriber cookie survives
                // Open. More than one pivot item means the sections have arrived.
                phone = Open("/Views/DailyPaperPage.xaml?paperId=" + yesterday, true);
                var pivot = Get<Pivot>(phone, "sectionsPivot");
                Until(phone, () => pivot.Items.Count > 1);
                Assert.Equal(DateTime.Today.AddDays(-1).ToString("dd.MM.yyyy"), Get<TextBlock>(phone, "Date").Text);
                Assert.Equal(Visibility.Collapsed, Get<WebContentControl>(phone, "LoadingFailedControl").Visibility);
                phone.OnUi(() =>
                {
                    var selector = (DailyTemplateSelector)pivot.ItemTemplate.LoadContent();
                    var article = (ArticleControl)selector.ArticleTemplate.LoadContent();
                    // The gesture listener comes from the Browser of a freshly loaded article
                    // template, not from a realized pivot item, yet flicks on it still move the
                    // pivot.
                    var listener = Microsoft.Phone.Controls.GestureService.GetGestureListener((DependencyObject)article.FindName("Browser"));
                    // Starting on the last section, a negative horizontal flick must wrap to index
                    // 0, and a positive flick must then wrap back to the last section.
                    pivot.SelectedIndex = pivot.Items.Count - 1;
                    listener.RaiseFlick(article, new FlickGestureEventArgs(Orientation.Horizontal, -500));
                    Assert.Equal(0, pivot.SelectedIndex);
                    listener.RaiseFlick(article, new FlickGestureEventArgs(Orientation.Horizontal, 500));
                    Assert.Equal(pivot.Items.Count - 1, pivot.SelectedIndex);
                });

                // The first tap after the paper's sections arrived, with the first selected.
                phone = Open("/Views/DailyPaperPage.xaml?paperId=" + yesterday, true);
                pivot = Get<Pivot>(phone, "sectionsPivot");
                Until(phone, () => pivot.Items.Count > 1);
                string articleId = phone.OnUi(() =>
                {
                    var selector = (DailyTemplateSelector)pivot.ItemTemplate.LoadContent();
                    // Taps the first article of section 0 through the list template the selector
                    // provides. The resulting URI must carry that article id and
                    // isDailyPaper=True.
                    return TapFirstArticle((ArticleList)selector.ListTemplate.LoadContent(), (VisualItemContainer)pivot.Items[0]);
                });
                Assert.Contains("articleId=" + articleId + "&isDailyPaper=True", phone.Do("show"));
            }
            finally
            {
                phone.OnUi(() => SessionManager.Instance.ClearCookies());
            }
        }

        [Fact]
        public void StockPageShowsTheFetchedStockOrTheFailure()
        {
            Phone phone = Open("/Views/StockPage.xaml?id=KNEBV");
            // Waits until LayoutRoot's context is the fetched Stock, since the page's fields bind
            // to it.
            Until(phone, () => Get<Grid>(phone, "LayoutRoot").DataContext is Stock);
            Assert.Equal("Kone", phone.OnUi(() => ((Stock)Get<Grid>(phone, "LayoutRoot").DataContext).Name));
            Assert.Equal("1.12%", Get<TextBlock>(phone, "changePercentageValue").Text);
            Assert.Contains("icon-market-down", phone.OnUi(() => ((System.Windows.Media.Imaging.BitmapImage)Get<Image>(phone, "arrow").Source).UriSource.ToString()));
            // Assert.Same requires the foreground to be the financeRedColor resource instance
            // itself, not an equal brush.
            Assert.Same(Application.Current.Resources["financeRedColor"], Get<TextBlock>(phone, "changePercentageValue").Foreground);
            Assert.Equal(AppResources.FinanceOrderBookDelayed.ToUpper(), Get<TextBlock>(phone, "orderBookTitle").Text);
            Until(phone, () => Get<Image>(phone, "chartImage").Source != null);

            // A change of ten percent has its arrow; a stock with no change yet shows the page.
            phone = Open("/Views/StockPage.xaml?id=TIETO");
            Until(phone, () => Get<Grid>(phone, "LayoutRoot").DataContext is Stock);
            Assert.Contains("icon-market-up", phone.OnUi(() => ((System.Windows.Media.Imaging.BitmapImage)Get<Image>(phone, "arrow").Source).UriSource.ToString()));
            phone = Open("/Views/StockPage.xaml?id=QTCOM");
            // For QTCOM it is enough that the contents scroll viewer becomes visible.
            Until(phone, () => Get<ScrollViewer>(phone, "contents").Visibility == Visibility.Visible);

            phone = Open("/Views/StockPage.xaml?id=NOPE");
            // The unknown id NOPE must show updateFailedMsg and keep the contents collapsed.
            Until(phone, () => Get<TextBlock>(phone, "updateFailedMsg").Visibility == Visibility.Visible);
            Assert.Equal(Visibility.Collapsed, Get<ScrollViewer>(phone, "contents").Visibility);
        }

        [Fact]
        public void FinanceAdsLoadTheirZonePagesAndATapOpensTheBrowserAndIsTracked()
        {
            Phone phone = Open("/Views/MainPage.xaml?tabId=2");
            // Waits for ad3's AdItem. The three ad controls must then carry zones fin-1 to fin-3,
            // in order.
            Until(phone, () => Get<ListAdControl>(phone, "ad3").DataContext != null);
            Assert.Equal(new[] { "fin-1", "fin-2", "fin-3" }, new[] { "ad1", "ad2", "ad3" }.Select(n => ((AdItem)Get<ListAdControl>(phone, n).DataContext).ZoneId));
            var ad = Get<ListAdControl>(phone, "ad1");
            var browser = phone.OnUi(() => (WebBrowser)ad.FindName("WebBrowser"));
            // Waits until ad1's browser content mentions the ad's target URL. The browser's Source
            // must be the stored AdContent/fin-1.html.
            Until(phone, () => (browser.SaveToString() ?? "").Contains("http://ads.example/rahastot"));
            Assert.Equal("AdContent/fin-1.html", browser.Source.ToString());
            phone.OnUi(() =>
            {
                // The ad script reports its height as "height||100" and its target as "URL||…". A
                // reported height of 100 must give LayoutRoot a height of 144, and a tap on the
                // blocking canvas then acts on the reported URL.
                browser.RaiseScriptNotify("height||100");
                browser.RaiseScriptNotify("URL||http://ads.example/rahastot");
                Assert.Equal(144, ((Grid)ad.FindName("LayoutRoot")).Height);
                ((FrameworkElement)ad.FindName("BlockingCanvas")).RaiseTap();
            });
            // The tap must open that URL in a WebBrowserTask and log an "Ad clicked" analytics
            // call that includes the URL.
            Assert.Equal("http://ads.example/rahastot", Last<WebBrowserTask>().Uri.ToString());
            Assert.Contains("Ad URL=http://ads.example/rahastot", FlurryWP8SDK.Api.Calls.Last(c => c.Contains("Ad clicked")));
        }
    }
}
