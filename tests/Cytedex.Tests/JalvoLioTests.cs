/*
 * Tests the DAx meter: events reaching the pixel URL through its queue, failed sends kept and
 * retried, pixel URL parsing, privileged labels, and the run and crash bookkeeping at start.
 * DAx.Meter is one shared instance, so tests reset what they depend on: ClearQueue drains the
 * queue, and CustomerC2 or PixelURL is set before notifying. Hits are read from the backend's
 * record of requests to the metrics host and polled by MeterHits, since sends complete in the
 * background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Backend;
using jalvoLio;
using jalvoLio.Utils;
using Xunit;

namespace Cytedex.Tests
{
    public class JalvoLioTests
    {
        /// <summary>
        /// Polls up to 100 times at 50 ms, about five seconds, until at least count matching hits
        /// exist, then returns every matching hit, which may be more than count. A shortfall is not
        /// asserted here; callers check the result themselves.
        /// </summary>
        private static List<Hit> MeterHits(BackendServer backend, int count, Func<Hit, bool> filter)
        {
            for (int i = 0; i < 100 && backend.Hits.Count(h => h.Host == "b.metrics.example" && filter(h)) < count; i++)
            {
                Thread.Sleep(50);
            }
            return backend.Hits.Where(h => h.Host == "b.metrics.example" && filter(h)).ToList();
        }

        /// <summary>
        /// Empties the meter's queue: requests that an unset meter (the app's placeholder customer) could not start
        /// stay at its head, and sends still on their way dequeue once more when they complete.
        /// </summary>
        private static void ClearQueue()
        {
            // Two passes with a 300 ms pause between them; the loop body is empty because Dequeue
            // does the work.
            for (int i = 0; i < 2; i++)
            {
                while (DAx.Queue.Dequeue() != null)
                {
                }
                Thread.Sleep(300);
            }
        }

        [Fact]
        public void AStartEventReachesThePixelUrlAndAViewFollowsThroughTheQueue()
        {
            var backend = TestBackend.Server;
            ClearQueue();
            // The app's own hits (resent from the queue) may come between, so only this test's (an id no article has) are counted.
            Func<Hit, bool> mine = h => h.Query.Contains("&ns_ap_event=Start") || h.Query.Contains("&id=9001");
            // Counts matching hits that arrived earlier, so that Skip(before) below leaves only
            // this test's two. With a count of 0, MeterHits returns without waiting.
            int before = MeterHits(backend, 0, mine).Count;
            // Gives the meter a numeric customer, so the requests queued below can start.
            DAx.Meter.CustomerC2 = "1234567";

            DAx.Meter.notify(jalvoLio.Events.Applications.EventType.Start, new Dictionary<string, string>());
            DAx.Meter.notify(jalvoLio.Events.Applications.EventType.View, new Dictionary<string, string> { { "type", "Article" }, { "id", "9001" } });

            // The first new hit must be the Start event at /p2, with a query beginning
            // ?Application& and carrying each listed label. The second must be the View for id
            // 9001.
            var hits = MeterHits(backend, before + 2, mine).Skip(before).ToList();
            Assert.Equal(2, hits.Count);
            Assert.Equal("/p2", hits[0].Path);
            Assert.StartsWith("?Application&", hits[0].Query);
            foreach (string label in new[] { "ns_ap_event=Start", "c3=Start", "c2=1234567", "ns_ap_runs=", "ns_ap_ver=", "ns_ap_res=480x800" })
            {
                Assert.Contains("&" + label, hits[0].Query);
            }
            Assert.Contains("&ns_ap_event=View", hits[1].Query);
            Assert.Contains("&id=9001", hits[1].Query);

            int hidden = 0;
            // Hidden is counted right after notify, so the dispatcher must raise it synchronously.
            DAx.Meter.Dispatcher.Hidden += (a, m) => hidden++;
            DAx.Meter.notify(jalvoLio.Events.DAx.EventType.Hidden, new Dictionary<string, string>());
            Assert.Equal(1, hidden);
        }

        [Fact]
        public void AFailedSendIsKeptAndSentAgainWithTheNextRehydratedEvent()
        {
            var backend = TestBackend.Server;
            ClearQueue();
            // Points the pixel URL at a path that does not answer, so the View for 9002 fails and
            // is kept under lastTimeout.
            DAx.Meter.PixelURL = "http://app.newsdesk.example/gone?Application";

            DAx.Meter.notify(jalvoLio.Events.Applications.EventType.View, new Dictionary<string, string> { { "id", "9002" } });
            // Waits up to about five seconds for lastTimeout to hold the request for 9002.
            for (int i = 0; i < 100 && !Storage.get("lastTimeout").ToString().Contains("&id=9002"); i++)
            {
                Thread.Sleep(50);
            }
            DAx.Meter.CustomerC2 = "1234567";
            // A View marked ns_rehydrated=1 must resend the kept request, which then reaches the
            // metrics host exactly once.
            DAx.Meter.notify(jalvoLio.Events.DAx.EventType.View, new Dictionary<string, string> { { "ns_rehydrated", "1" } });

            Assert.Single(MeterHits(backend, 1, h => h.Query.Contains("&id=9002")));
        }

        [Fact]
        public void PixelUrlQueryPairsBecomeLabelsAndAPageNameReplacesThePage()
        {
            DAx meter = DAx.Meter;
            // A pair with a value, such as c2=42, moves into CustomLabels and leaves the URL. A
            // bare item such as home stays in the query.
            meter.PixelURL = "http://b.metrics.example/p2?c2=42&home";
            Assert.Equal("http://b.metrics.example/p2?home", meter.PixelURL);
            Assert.Equal("42", meter.CustomLabels["c2"]);

            // A value without a scheme is treated as a page name: it is escaped and replaces the
            // query of the current URL. A non-numeric CustomerC2 afterwards leaves the URL
            // unchanged.
            meter.PixelURL = "Stock page";
            Assert.Equal("http://b.metrics.example/p2?Stock%20page", meter.PixelURL);

            meter.CustomerC2 = "not a number";
            Assert.Equal("http://b.metrics.example/p2?Stock%20page", meter.PixelURL);
        }

        [Fact]
        public void PlainLabelsCannotReplacePrivilegedOnes()
        {
            var measurement = new DAx.Measurement();
            // A new Measurement already has a c12 label. A plain SetLabel cannot replace it but
            // can set c1, and Package still emits the original c12.
            string visitor = measurement.GetLabel("c12")[0].Value;

            measurement.SetLabel("c12", "someone else");
            measurement.SetLabel("c1", "5");

            Assert.Equal(visitor, measurement.GetLabel("c12").Single().Value);
            Assert.Equal("5", measurement.GetLabel("c1").Single().Value);
            Assert.Contains("&c12=" + visitor, measurement.Package());
        }

        [Fact]
        public void AStartWithoutACleanExitIsACrashAfterANewVersionAnUpdateAndRunsCount()
        {
            Assert.NotNull(DAx.Meter);
            // Stored state: 5 runs, an exitCode equal to lastRun rather than the "0" a clean exit
            // writes, and version 0.9. The start must therefore count as a crash of session
            // 1700000000, raise runs to 6, set exitCode to the new lastRun, and report 0.9 in
            // ns_ap_updated.
            jalvoLio.Products.Applications.Store.FirstRun = false;
            Storage.set("runs", "5");
            Storage.set("lastRun", "1700000000");
            Storage.set("exitCode", "1700000000");
            Storage.set("appVersion", "0.9");

            // A new Applications instance followed by a start measurement performs the start
            // bookkeeping that the asserts below check.
            new jalvoLio.Products.Applications();
            var start = new jalvoLio.Products.Applications.AppStartMeasurement(new jalvoLio.Events.Applications.EventArgs(jalvoLio.Events.Applications.EventType.Start));

            Assert.True(jalvoLio.Products.Applications.Store.Crashed);
            Assert.Equal("1700000000", jalvoLio.Products.Applications.Store.CrashedSession);
            Assert.Equal("6", jalvoLio.Products.Applications.Store.Runs.Value);
            Assert.Equal(jalvoLio.Products.Applications.Store.LastRun.Value, jalvoLio.Products.Applications.Store.ExitCode.Value);
            Assert.Equal("0.9", start.GetLabel("ns_ap_updated")[0].Value);

            // Raising the application's Exit must store an exitCode of "0", the mark of a clean
            // exit.
            System.Windows.Application.Current.RaiseExit();
            Assert.Equal("0", jalvoLio.Products.Applications.Store.ExitCode.Value);
        }
    }
}
