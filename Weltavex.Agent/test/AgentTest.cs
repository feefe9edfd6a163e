/*
 * Drives the agent end to end against a background HttpListener thread that serves feed texts from
 * the shared Served map. SetUp rebuilds the database and stores two feeds pointing at that
 * listener. Each test then runs Registrator.exe, the service, AgentTask or FeedReaderTask and
 * counts the stored entries. Work on other threads is awaited by polling through Wait, and
 * Requests counts listener hits so a test can tell when a pass has begun. Served and the printed
 * lines are touched from other threads, so each access takes a lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using FeedReader;
using NUnit.Framework;
using Weltavex.FeedParser;

namespace Weltavex.Agent
{
    /// <summary>
    /// The agent's jobs against feeds served on 127.0.0.1: an RSS 2.0 feed, an Atom feed and,
    /// from Database.Reset, a feed whose link answers nothing.
    /// </summary>
    public class AgentTest
    {
        /// <summary>
        /// Only feed links starting with this prefix reach the listener; Reset's feed carries no
        /// port and is never served here.
        /// </summary>
        private const string Root = "http://127.0.0.1:18080/";
        /// <summary>
        /// Maps a path to its body text. SetUp restores the two samples, and tests swap in a new
        /// body under the lock while the listener reads it.
        /// </summary>
        private static readonly Dictionary<string, string> Served = new Dictionary<string, string>();
        /// <summary>
        /// Incremented by the listener thread for every request, 404s included; tests read it only
        /// to compare counts.
        /// </summary>
        private static int Requests;
        // An entry with an unset date, which the database refuses, fails each pass's submit.
        private static readonly string UnsetDate = Resources.AtomExample.Replace("</feed>", "<entry><title>Unset</title><id>urn:unset</id><updated>0001-01-01T00:00:00Z</updated></entry></feed>");
        private readonly HttpListener _Listener = new HttpListener();

        [OneTimeSetUp]
        public void StartServer()
        {
            _Listener.Prefixes.Add(Root);
            _Listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    // Blocks until a request arrives. The loop never ends, and the background flag
                    // keeps it from holding the test process open.
                    var context = _Listener.GetContext();
                    string text;
                    // Keyed by AbsolutePath, so a query string is ignored: a link such as rss?3 is
                    // served the /rss text.
                    lock (Served) Served.TryGetValue(context.Request.Url.AbsolutePath, out text);
                    Interlocked.Increment(ref Requests);
                    var bytes = Encoding.UTF8.GetBytes(text ?? "");
                    // An unknown path answers 404 with an empty body.
                    context.Response.StatusCode = text == null ? 404 : 200;
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        [SetUp]
        public void SetUp()
        {
            Database.Reset();
            lock (Served)
            {
                // Restored on every run because tests replace the atom body.
                Served["/rss"] = Resources.rss2sample;
                Served["/atom"] = Resources.AtomExample;
            }
            using (var context = new FeedDataContext())
            {
                // With Reset's feed, three feeds are stored, and only these two reach the
                // listener.
                context.Feeds.InsertOnSubmit(new Feed { Id = Guid.NewGuid(), Title = "Liftoff News", Link = Root + "rss" });
                context.Feeds.InsertOnSubmit(new Feed { Id = Guid.NewGuid(), Title = "Example Feed", Link = Root + "atom" });
                context.SubmitChanges();
            }
        }

        private static int StoredEntries()
        {
            using (var context = new FeedDataContext())
                return context.FeedItems.Count(i => i.Feed.Link.StartsWith(Root));
        }

        private static void Wait(Func<bool> condition)
        {
            // The condition is checked before each 100 ms sleep; after 60 seconds the test fails
            // instead of hanging.
            for (var watch = Stopwatch.StartNew(); !condition(); Thread.Sleep(100))
                if (watch.Elapsed.TotalSeconds > 60) Assert.Fail("Timed out");
        }

        /// <summary>
        /// Runs Registrator.exe until its third pass has begun, so the second pass and its submit
        /// are done, and returns what it printed.
        /// </summary>
        private static List<string> RunRegistrator()
        {
            var lines = new List<string>();
            var start = new ProcessStartInfo("mono", "Registrator.exe") { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8, WorkingDirectory = TestContext.CurrentContext.TestDirectory };
            // With a UTF-8 locale and a UTF-8 reader, the Cyrillic line prefixes arrive intact for
            // the StartsWith checks.
            start.EnvironmentVariables["LANG"] = "C.UTF-8";
            using (var process = Process.Start(start))
            {
                // Lines arrive on another thread; Data is null at the end of output and is stored
                // as an empty string.
                process.OutputDataReceived += (sender, e) => { lock (lines) lines.Add(e.Data ?? ""); };
                process.BeginOutputReadLine();
                // With one such line per stored feed and three feeds, more than six lines means
                // the third pass has begun.
                Wait(() => { lock (lines) return lines.Count(l => l.StartsWith("Рассматривается фид: ")) > 6; });
                // Kill ends the run once enough has been seen; WaitForExit waits for the process
                // to be gone before the lines are returned.
                process.Kill();
                process.WaitForExit();
            }
            return lines;
        }

        [Test]
        public void RegistratorStoresNewEntriesOnce()
        {
            var lines = RunRegistrator();
            lock (lines)
                CollectionAssert.AreEquivalent(new[] { "Star City", "", "The Engine That Does More", "Astronauts' Dirty Laundry", "Atom-Powered Robots Run Amok" },
                    lines.Where(l => l.StartsWith("Добавлена запись: ")).Select(l => l.Substring(18)));
            using (var context = new FeedDataContext())
                Assert.AreEqual(1, context.FeedItems.Count(i => i.Feed.Link == Root + "rss" && i.Link == null));
            // Four RSS entries and one Atom entry, each stored once, even though two passes ran.
            Assert.AreEqual(5, StoredEntries());
        }

        [Test]
        public void RegistratorGoesOnAfterAFailedSubmit()
        {
            // One bad entry fails the whole pass's submit, so the RSS entries served alongside it
            // are refused too: 0 are stored after two passes.
            lock (Served) Served["/atom"] = UnsetDate;
            var lines = RunRegistrator();
            // The failure is printed, and the process still reaches its third pass.
            lock (lines) Assert.IsTrue(lines.Any(l => l.StartsWith("Ошибка: SqlDateTime overflow")));
            Assert.AreEqual(0, StoredEntries());
        }

        /// <summary>
        /// Exposes the protected service handlers so the test can call start, pause, continue and
        /// stop directly, in its own order.
        /// </summary>
        private class Service : AgentService
        {
            public void Start() { OnStart(null); }
            public void Pause() { OnPause(); }
            public void Continue() { OnContinue(); }
            public void End() { OnStop(); }
        }

        [Test]
        public void ServiceStoresEntriesUntilPausedAndAgainAfterContinueUntilStopped()
        {
            var service = new Service();
            lock (Served) Served["/atom"] = UnsetDate;
            // Each pass requests the two Root feeds, so a third new request belongs to the next
            // pass.
            int requests = Requests;
            service.Start();
            // The second pass has begun, so the first one and its failed submit are done.
            Wait(() => Requests > requests + 2);
            service.Pause();
            // The first pass stored nothing, RSS entries included, because its submit failed.
            Assert.AreEqual(0, StoredEntries());
            lock (Served) Served["/atom"] = Resources.AtomExample;
            service.Continue();
            // With the valid Atom text, the next pass stores all five entries.
            Wait(() => StoredEntries() == 5);
            service.Pause();
            lock (Served)
                Served["/atom"] = Resources.AtomExample.Replace("</feed>", "<entry><title>Second</title><id>urn:second</id><updated>2003-12-14T08:00:00Z</updated></entry></feed>");
            // Gives a paused service time in which a pass could run; the count staying at 5 shows
            // that none stored anything.
            Thread.Sleep(1000);
            Assert.AreEqual(5, StoredEntries());
            service.Continue();
            // After Continue, the added Second entry makes six.
            Wait(() => StoredEntries() == 6);
            service.End();
        }

        [Test]
        public void InstallUtilRunsServiceInstaller()
        {
            // Runs the installers in Weltavex.Agent.exe through Mono's installutil; the output
            // becomes the failure message if the exit code is not 0.
            var start = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe Weltavex.Agent.exe") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = TestContext.CurrentContext.TestDirectory };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.AreEqual(0, process.ExitCode, output);
                // OnCommitted in the output shows that the commit step ran.
                StringAssert.Contains("OnCommitted", output);
            }
        }

        [Test]
        public void AgentTaskTakesFeedsPerThreadFeeds()
        {
            using (var context = new FeedDataContext())
            {
                // Adds FeedsPerThread feeds (10 by default) to the three already stored, so there
                // are more feeds than one task takes.
                for (int i = 0; i < FeedReader.Agent.Default.FeedsPerThread; i++)
                    context.Feeds.InsertOnSubmit(new Feed { Id = Guid.NewGuid(), Link = Root + "rss?" + i });
                context.SubmitChanges();
                var task = new AgentTask();
                // Constructing the task already marks exactly FeedsPerThread feeds with an
                // UpdateDate, for example 10 of 13, before Execute runs.
                Assert.AreEqual(FeedReader.Agent.Default.FeedsPerThread, context.ExecuteQuery<int>("SELECT COUNT(*) FROM [dbo].[Feed] WHERE [UpdateDate] IS NOT NULL").Single());
                task.Execute();
            }
        }

        [Test]
        public void FeedReaderTaskAddsTheEntriesTheFeedDoesNotHold()
        {
            var log = new System.IO.StringWriter();
            // Captures Trace output so the error logged for the missing feed can be found; the
            // listener is removed by name at the end.
            Trace.Listeners.Add(new TextWriterTraceListener(log) { Name = "test" });
            using (var context = new FeedDataContext())
            {
                var feed = context.Feeds.Single(f => f.Link == Root + "rss");
                // Uses the LocalId the parser derives for the sample's Star City entry, so the
                // task must skip that entry; the expected list holds Star City once.
                feed.Items.Add(new FeedItem { Feed = feed, Title = "Star City", LocalId = "http://liftoff.msfc.nasa.gov/2003/06/03.html#item573".GetGuidByString() });
                // A feed that answers 404 adds nothing; its error is logged, not thrown on the thread pool.
                var missing = new Feed { Link = Root + "missing" };
                new FeedReaderTask(missing);
                // The task adds entries to the feed's Items in memory. The test waits on that
                // collection rather than on the database, and nothing is submitted.
                new FeedReaderTask(feed);
                Wait(() => feed.Items.Any(i => i.Title == "Astronauts' Dirty Laundry"));
                CollectionAssert.AreEquivalent(new[] { "Star City", "", "The Engine That Does More", "Astronauts' Dirty Laundry" }, feed.Items.Select(i => i.Title));
                // The logged line pairs the feed link with the exception type.
                Wait(() => log.ToString().Contains(Root + "missing: System.Net.WebException"));
                CollectionAssert.IsEmpty(missing.Items);
            }
            Trace.Listeners.Remove("test");
        }
    }
}
