using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Backend;
using PressEngine;
using PressEngine.ExtensionMethods;
using Xunit;

namespace Cytedex.Tests
{
    /// <summary>
    /// The engine's own rules, through the engine against the backend stand-in.
    /// </summary>
    public class EngineTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        private static Task<FeedLoadResult> Loaded(PressEngineModel engine, string id)
        {
            var done = new TaskCompletionSource<FeedLoadResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            engine.FeedLoadCompletedEvent += result =>
            {
                if (result.SectionId == id)
                {
                    done.TrySetResult(result);
                }
            };
            return done.Task.WaitAsync(Timeout);
        }

        private static Task Idle(PressEngineModel engine)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            engine.IsLoadingChanged += () =>
            {
                if (!engine.IsLoading())
                {
                    done.TrySetResult(true);
                }
            };
            return done.Task.WaitAsync(Timeout);
        }

        private static string[] Ids(IEnumerable<System.Text.Json.Nodes.JsonObject> articles)
        {
            return articles.Select(a => a["id"].ToString()).ToArray();
        }

        [Fact]
        public async Task FeedFillsItsSectionAndListAndCompletesOnTheUiThread()
        {
            BackendServer backend = TestBackend.Server;
            var engine = new PressEngineModel();
            bool onUiThread = false;
            engine.FeedLoadCompletedEvent += r => onUiThread = Deployment.Current.Dispatcher.CheckAccess();
            Task<FeedLoadResult> loaded = Loaded(engine, "paauutiset");

            engine.LoadFeed("paauutiset", false);
            FeedLoadResult result = await loaded;

            Assert.Equal(FeedLoadError.NoError, result.Error);
            Assert.True(onUiThread);
            Assert.True(engine.IsFeedLoaded("paauutiset"));
            Assert.Equal(Ids(backend.ArticlesOf("paauutiset")), engine.MainSection().Articles.Select(a => a.Id));
            Assert.Equal("Pääuutiset", engine.GetSection("paauutiset").Name);
            // The feed's news box and ad sit at their positions between the articles.
            var items = engine.MainSectionVisual().Items;
            Assert.NotNull(items[1].NewsBox);
            Assert.Equal("list-1", items[3].Ad.ZoneId);
            Assert.Equal(engine.MainSection().Articles.Count + 2, items.Count);
        }

        [Fact]
        public async Task QueueLoadsEveryStartupFeedOneAfterAnotherWithThePrioritizedFirst()
        {
            TestBackend.Server.ToString();
            var engine = new PressEngineModel();
            var order = new List<string>();
            engine.FeedLoadCompletedEvent += r => order.Add(r.SectionId);
            Task idle = Idle(engine);

            engine.LoadFeed("paauutiset", false);
            engine.PrioritizeLoadQueue("stocklist");
            await idle;

            // The main feed was already under way; both stock lists come next.
            Assert.Equal(new[] { "paauutiset", "stocklist", "ownlist" }, order.Take(3));
            Assert.True(order.IndexOf("sections") < order.IndexOf("sijoittaminen"));
            Assert.All(new[] { "finance", "gainers", "losers", "popular", "foreignindices", "uusimmat", "luetuimmat", "ads", "blog" },
                id => Assert.True(engine.IsFeedLoaded(id), id));
            Assert.Equal(order.Count, order.Distinct().Count());
            Assert.Equal(new[] { "sijoittaminen", "yrittaminen", "porssi_uutiset", "blog" }, engine.SectionsForCategoriesPage().Select(s => s.Id));
            Assert.True(engine.FinanceData.Gainers.Count > 0);
            Assert.Equal("OMX Helsinki", engine.StockListData.OMXHelsinki.Name);
            Assert.NotEmpty(engine.StockListData.OMXHelsinki);
        }

        [Fact]
        public async Task LatestListPagesAfterItsLastShownArticle()
        {
            BackendServer backend = TestBackend.Server;
            var engine = new PressEngineModel();
            VisualItemContainer all = engine.LatestSectionAllVisual();
            all.ListButtonToBottom("Lisää");
            Task<FeedLoadResult> loaded = Loaded(engine, "uusimmat");
            engine.LoadFeed("uusimmat", false);
            await loaded;
            string[] expected = Ids(backend.ArticlesOf("uusimmat"));
            Assert.Equal(10, engine.LatestSection().Articles.Count);
            Assert.Equal(expected[9], all.LastArticleId);

            all.MaxArticleItems += 10;
            loaded = Loaded(engine, "uusimmat");
            engine.LoadMoreArticlesToLatestSectionAfterId(11, all.LastArticleId);
            await loaded;

            Assert.Equal(expected, engine.LatestSection().Articles.Select(a => a.Id));
            Assert.Equal(expected, all.Items.Where(i => i.Article != null).Select(i => i.Article.Id));
            Assert.Equal("Lisää", all.Items.Last().ListButton);
            Assert.Equal(10, engine.LatestSectionMainPageVisual().Items.Count(i => i.Article != null));
        }

        [Fact]
        public async Task TagFeedFillsTheTagWordSection()
        {
            BackendServer backend = TestBackend.Server;
            var engine = new PressEngineModel();
            Task<FeedLoadResult> loaded = Loaded(engine, "korot");

            engine.LoadTagWordArticlesBySectionId("korot", "Korot");
            await loaded;

            Assert.Equal(Ids(backend.ArticlesOf("uusimmat").Concat(backend.ArticlesOf("paauutiset")).Distinct()
                    .Where(a => a["categories"].AsArray().Any(c => (string)c["slug"] == "korot")).OrderByDescending(a => (DateTime)a["published"])),
                engine.TagWordSection().Articles.Select(a => a.Id));
            Assert.Same(engine.TagWordSection(), engine.GetSection("korot"));
            Assert.Equal(engine.TagWordSection().Articles.Count, engine.TagWordSectionVisual().Items.Count);
        }

        [Fact]
        public async Task SessionCookieLogsInAndOpensThePaperOnlyForAMarkedSubscriber()
        {
            BackendServer backend = TestBackend.Server;
            var container = new CookieContainer();
            var login = new Uri("http://app.newsdaily.example/5/i/mobiili/kl_mobiili/login/submit?username=demo&password=demo");
            using (var client = new HttpClient(new HttpClientHandler { CookieContainer = container, AllowAutoRedirect = false }))
            {
                Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync(login)).StatusCode);
            }
            CookieCollection cookies = container.GetCookies(login);
            var changed = new List<string>();
            SessionManager.Instance.ClearCookies();
            SessionManager.Instance.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            SessionManager.Instance.AddCookies(cookies);
            Assert.True(SessionManager.Instance.LoggedIn);
            Assert.Equal(new[] { "LoggedIn" }, changed);

            var engine = new PressEngineModel();
            Task<FeedLoadResult> loaded = Loaded(engine, "paivanlehti");
            engine.setCurrentPaper("");
            FeedLoadResult refused = await loaded;
            Assert.Equal(402, refused.Error);
            Assert.Contains("/5/i/mobiili/kl_mobiili/login/form", refused.ErrorData);
            Assert.True(engine.IsFeedLoaded("paivanlehti"));
            Assert.Empty(engine.CurrentPaperSectionsVisual);

            backend.MarkSubscriber(cookies[BackendServer.SessionCookie].Value);
            loaded = Loaded(engine, "paivanlehti");
            engine.setCurrentPaper("");
            Assert.Equal(FeedLoadError.NoError, (await loaded).Error);
            VisualItemContainer first = engine.CurrentPaperSectionsVisual.First();
            Assert.Same(first.Section, engine.GetSection(first.Section.Id));
            Assert.NotEmpty(first.Section.Articles);

            SessionManager.Instance.ClearCookies();
            Assert.False(SessionManager.Instance.LoggedIn);
            Assert.Equal(2, changed.Count);
        }

        [Fact]
        public async Task TooOldAppVersionRaisesUpdateRequiredAndStopsTheQueue()
        {
            BackendServer backend = TestBackend.Server;
            var engine = new PressEngineModel();
            var notice = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            engine.UpdateRequiredEvent += (title, message) => notice.TrySetResult(title + "|" + message);
            Task idle = Idle(engine);
            backend.MinimumAppVersion = "3.0";
            string version = SessionManager.AppVersion;
            SessionManager.AppVersion = "2.5";
            try
            {
                engine.LoadFeed("luetuimmat", false);
                string text = await notice.Task.WaitAsync(Timeout);
                await idle;

                Assert.Contains("Päivitä sovellus|", text);
                Assert.Contains("3.0", text);
                Assert.False(engine.IsFeedLoaded("paauutiset"));
            }
            finally
            {
                backend.MinimumAppVersion = "0";
                SessionManager.AppVersion = version;
            }
        }

        [Fact]
        public async Task FailedFeedCompletesWithItsStatusAndShowsTheErrorOnce()
        {
            TestBackend.Server.ToString();
            var engine = new PressEngineModel();
            int shown = 0;
            engine.ShowFeedLoadingErrorEvent += () => shown++;
            Task<FeedLoadResult> missing = Loaded(engine, "nosuchfeed");
            Task idle = Idle(engine);

            engine.LoadFeed("nosuchfeed", false);
            engine.LoadFeed("alsomissing", false);
            engine.PrioritizeLoadQueue("alsomissing");

            Assert.Equal(404, (await missing).Error);
            await idle;
            Assert.Equal(1, shown);
            Assert.True(engine.IsFeedLoaded("alsomissing"));
        }

        [Fact]
        public void SettingsLastAcrossARestart()
        {
            Settings settings = new PressEngineModel().GetSettings();
            settings.WelcomeMessageShown = true;
            settings.ArticleContentFontSize = 21;

            IsolatedStorageSettings.Reload();
            Settings restarted = new PressEngineModel().GetSettings();

            Assert.True(restarted.WelcomeMessageShown);
            Assert.Equal(21, restarted.ArticleContentFontSize);
            restarted.WelcomeMessageShown = false;
        }

        [Theory]
        [InlineData("-1.25%", NumberSign.Negative)]
        [InlineData("+1.25%", NumberSign.Positive)]
        [InlineData("+0.00%", NumberSign.PositiveZero)]
        [InlineData("1.25", NumberSign.NonSigned)]
        [InlineData("-", NumberSign.NonSigned)]
        [InlineData(" +3,5 % ", NumberSign.Positive)]
        public void ValidateSignedNumberTellsTheSign(string value, NumberSign sign)
        {
            Assert.Equal(sign, value.ValidateSignedNumber());
        }
    }
}
