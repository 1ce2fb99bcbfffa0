/*
 * One run of the periodic scheduled agent is expected to rewrite the back of two tiles: the
 * primary tile and a pinned section tile. Each gets the first article title of its own section
 * feed, as served by the shared test backend.
 */
using System;
using System.Linq;
using LiveTileAgent;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Xunit;

namespace Cytedex.Tests
{
    public class LiveTileAgentTests
    {
        [Fact]
        public void OnInvokeRefreshesThePrimaryAndThePinnedTilesFromTheirFeeds()
        {
            // Reading Server starts the shared backend and points the network at it before the
            // agent asks for any feed.
            var backend = TestBackend.Server;
            var uri = new Uri("/Views/SectionsPage.xaml?section=yrittaminen", UriKind.Relative);
            ShellTile.Create(uri, new FlipTileData { Title = "Yrittäminen" });
            ShellTile pinned = ShellTile.ActiveTiles.Single(t => t.NavigationUri == uri);
            try
            {
                var agent = new ScheduledAgent();
                agent.Invoke(new PeriodicTask("LiveTileAgent"));

                Assert.True(agent.IsCompleted);
                var primary = (FlipTileData)ShellTile.ActiveTiles.First().Data;
                Assert.Equal("Newsdesk", primary.BackTitle);
                Assert.Equal((string)backend.ArticlesOf("paauutiset").First()["title"], primary.BackContent);
                Assert.Equal((string)backend.ArticlesOf("yrittaminen").First()["title"], ((FlipTileData)pinned.Data).BackContent);
            }
            finally
            {
                // The pinned tile is deleted in finally so it does not stay into later tests of
                // the same process when an assertion fails.
                pinned.Delete();
            }
        }
    }
}
