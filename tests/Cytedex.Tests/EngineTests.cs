/*
 * Exercises the press engine directly: loading one feed, the startup load queue with its
 * prioritization, and the sign check on number strings. Loaded and Idle turn engine events into
 * tasks that complete on the first matching result, or when loading stops, and that time out after
 * 20 seconds so a missing event fails the test instead of hanging it. Each test creates its own
 * PressEngineModel and subscribes before starting a load, so an early completion is not missed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
            // RunContinuationsAsynchronously stops the awaiting test from resuming inside the
            // engine's event handler. TrySetResult ignores any later result for the same section.
            var done = new TaskCompletionSource<FeedLoadResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            engine.FeedLoadCompletedEvent += result =>
            {
                if (result.SectionId == id)
                {
                    done.TrySetResult(result);
                }
            };
            // WaitAsync faults with a TimeoutException once Timeout passes; the handler stays
            // subscribed either way.
            return done.Task.WaitAsync(Timeout);
        }

        private static Task Idle(PressEngineModel engine)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Completes the first time IsLoadingChanged fires while the engine is not loading, so
            // it must be attached before the first load starts.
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
            // Records whether the completion event ran on the dispatcher thread.
            engine.FeedLoadCompletedEvent += r => onUiThread = Deployment.Current.Dispatcher.CheckAccess();
            // Attached before LoadFeed, so even a fast completion is seen.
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
            // Item 1 holds the news box and item 3 the list-1 ad, so the visual list has two more
            // items than the section has articles.
            Assert.NotNull(items[1].NewsBox);
            Assert.Equal("list-1", items[3].Ad.ZoneId);
            Assert.Equal(engine.MainSection().Articles.Count + 2, items.Count);
        }

        [Fact]
        public async Task QueueLoadsEveryStartupFeedOneAfterAnotherWithThePrioritizedFirst()
        {
            // Touching TestBackend.Server makes sure the backend exists before the engine starts
            // loading.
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
            // The sections feed must finish before sijoittaminen, and no feed may complete twice,
            // which the Distinct count checks.
            Assert.True(order.IndexOf("sections") < order.IndexOf("sijoittaminen"));
            Assert.All(new[] { "finance", "gainers", "losers", "popular", "foreignindices", "uusimmat", "luetuimmat", "ads", "blog" },
                id => Assert.True(engine.IsFeedLoaded(id), id));
            Assert.Equal(order.Count, order.Distinct().Count());
            // The categories page must list exactly these four section ids, in this order.
            Assert.Equal(new[] { "sijoittaminen", "yrittaminen", "porssi_uutiset", "blog" }, engine.SectionsForCategoriesPage().Select(s => s.Id));
            Assert.True(engine.FinanceData.Gainers.Count > 0);
            Assert.Equal("OMX Helsinki", engine.StockListData.OMXHelsinki.Name);
            Assert.NotEmpty(engine.StockListData.OMXHelsinki);
        }

        [Theory]
        [InlineData("-1.25%", NumberSign.Negative)]
        [InlineData("+1.25%", NumberSign.Positive)]
        [InlineData("+0.00%", NumberSign.PositiveZero)]
        [InlineData("1.25", NumberSign.NonSigned)]
        [InlineData("+n/a", NumberSign.NonSigned)]
        public void ValidateSignedNumberTellsTheSign(string value, NumberSign sign)
        {
            // A leading "-" gives Negative, "+" with a nonzero value gives Positive, and "+0.00%"
            // gives PositiveZero. "1.25", which has no sign, and "+n/a", which is not a number,
            // both give NonSigned.
            Assert.Equal(sign, value.ValidateSignedNumber());
        }
    }
}
