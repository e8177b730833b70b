/*
 * Exercises the client's results queue, its log-file deletion and its config fetch. The queue is
 * static and shared between tests, so each queue test first empties it with Drain before pushing,
 * and Drain also serves as the final check by returning what is left, oldest first. The delete
 * test builds a throwaway temp folder of four files and removes it at the end. The config test
 * runs an HttpListener on a free loopback port whose loop counts requests per path and answers 503
 * or 200 by that count.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ReadinessTool.Client;
using ReadinessTool.Interface.Messages;
using Xunit;

namespace ReadinessTool.Tests
{
    /// <summary>
    /// The program's own jobs beside the send path: the queue of earlier results (limitQueueLength 5 in
    /// App.config), deleting the log files and fetching the config files.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Builds a result with a non-empty Buffer and the given carried results, so the queue
        /// tests can see both being stripped or queued again; a non-null exception makes the queue
        /// treat the result as failed, which the second test relies on.
        /// </summary>
        static ReadinessMessage Message(string site, string exception = null, params ReadinessMessage[] last)
        {
            return new ReadinessMessage { SiteName = site, MessageException = exception, Buffer = "ABC", LastMessages = last.ToList() };
        }

        static string[] Drain()
        {
            // Asking for int.MaxValue takes every queued result and removes them, so the queue is
            // left empty for whatever runs next.
            return MessagesQueueManagement.GetLastMessages(int.MaxValue).Select(m => m.SiteName).ToArray();
        }

        [Fact]
        public void QueueKeepsTheNewestResultsAndHandsOutTheOldestFirst()
        {
            Drain();
            // Seven pushes into a queue capped at 5: m1 and m2 are dropped and m3 to m7 remain.
            for (var i = 1; i <= 7; i++)
                MessagesQueueManagement.PushMessageToQueue(Message("m" + i, null, Message("carried")));

            var next = MessagesQueueManagement.GetLastMessages(3);

            Assert.Equal(new[] { "m3", "m4", "m5" }, next.Select(m => m.SiteName));
            // Queued results are kept without their carried LastMessages and with an empty Buffer,
            // so results handed out again don't nest earlier ones inside them.
            Assert.All(next, m => { Assert.Null(m.LastMessages); Assert.Equal("", m.Buffer); });
            Assert.Equal(new[] { "m6", "m7" }, Drain());
        }

        [Fact]
        public void FailedResultQueuesAgainTheResultsItCarried()
        {
            Drain();
            for (var i = 1; i <= 5; i++)
                MessagesQueueManagement.PushMessageToQueue(Message("m" + i));

            // Room is made for the carried results and the failed one: the queue is cut to 5 - 2 - 1 and
            // then 2 + 1 are added.
            MessagesQueueManagement.PushMessageToQueue(Message("failed", "no reply", Message("a"), Message("b")));

            // Only the newest two, m4 and m5, survive the cut; the carried a and b go in before
            // the failed result itself, so the failed one is handed out last.
            Assert.Equal(new[] { "m4", "m5", "a", "b", "failed" }, Drain());
        }

        [Fact]
        public void DeleteRemovesTheFilesMatchingTheLastBackslashSegment()
        {
            // "<folder>\<pattern>"; without MONO_IOMAP the folder's own name ends in the backslash here.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "\\";
            Directory.CreateDirectory(folder);
            // Two names match ReadinessTool.Client*.log, one shares the prefix with another
            // extension and one has the extension with another prefix, so both halves of the
            // wildcard are checked.
            foreach (var name in new[] { "ReadinessTool.Client.log", "ReadinessTool.Client.1.log", "ReadinessTool.Client.txt", "other.log" })
                File.WriteAllText(Path.Combine(folder, name), "x");

            // The part after the last backslash is the file pattern and the part before it is the
            // folder searched.
            Assert.True(FileInfoHelper.Delete(folder + "ReadinessTool.Client*.log"));
            Assert.Equal(new[] { "ReadinessTool.Client.txt", "other.log" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // A folder that doesn't exist gives false rather than an exception.
            Assert.False(FileInfoHelper.Delete(folder + "missing\\*.log"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task GetConfigRetriesASecondApartUntilTheUrlAnswersOrTheRetriesRunOut()
        {
            // Keyed by request path, so the fetches running at the same time are counted apart.
            var attempts = new ConcurrentDictionary<string, int>();
            var listener = new HttpListener();
            var url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            var serving = Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    // Closing the listener in finally makes GetContext throw, which ends this loop
                    // and the serving task.
                    try { context = listener.GetContext(); } catch { return; }
                    var count = attempts.AddOrUpdate(context.Request.Url.AbsolutePath, 1, (_, n) => n + 1);
                    // /flaky fails twice, then answers; /down never answers well.
                    context.Response.StatusCode = context.Request.Url.AbsolutePath == "/flaky" && count > 2 ? 200 : 503;
                    context.Response.Close();
                }
            });
            try
            {
                var started = DateTime.UtcNow;
                // The three fetches run together so their waits overlap; /flaky with 5 retries
                // gets 503, 503 and then 200 on its third attempt, and /down with 1 retry is asked
                // twice and fails.
                var results = await Task.WhenAll(
                    MessageHandling.GetConfig(url + "flaky", 5),
                    MessageHandling.GetConfig(url + "down", 1),
                    // Nothing listens there: each failed attempt is logged and retried.
                    MessageHandling.GetConfig("http://127.0.0.1:" + FreePort() + "/", 1));

                Assert.Equal(new[] { true, false, false }, results.Select(r => r.IsSuccess));
                // Path of a successful result is the URL that answered.
                Assert.Equal(url + "flaky", results[0].Path);
                Assert.Equal(3, attempts["/flaky"]);
                Assert.Equal(2, attempts["/down"]);
                Assert.True(DateTime.UtcNow - started >= TimeSpan.FromSeconds(3));
            }
            finally
            {
                listener.Close();
            }
        }

        /// <summary>
        /// Binding port 0 lets the operating system choose an unused port; the socket is stopped at
        /// once so the port is free for the HttpListener, or left with nothing listening for the
        /// unreachable fetch.
        /// </summary>
        static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }
    }
}
