/*
 * Tests the log lines written by GeneralLogginigAspect. Woven calls the aspect's OnEntry,
 * OnSuccess or OnException and OnExit by hand around a body. Recorder serves as service locator,
 * logging provider and logger at once, so every line the aspect writes lands in one list. The
 * tests cover the Enter, Success, Exception and Fail lines for plain calls, throwing calls and
 * calls whose returned task completes later, plus the mapping from level to method in ByLevel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using Obvivan.Logging;
using Obvivan.Logging.Aspects.Extensions;
using Obvivan.Logging.Interfaces;
using PostSharp.Aspects;
using Xunit;

namespace ReadinessTool.Tests
{
    public class LoggingAspectTests
    {
        /// <summary>Records each line as "Level text"; the service locator hands it out as the logging provider.</summary>
        class Recorder : ServiceLocatorImplBase, ILoggingProvider, ILogger
        {
            public readonly List<string> Lines = new List<string>();
            /// <summary>
            /// The lock is needed because the aspect can log from a task continuation on another
            /// thread while the test is reading.
            /// </summary>
            void Add(string level, string format, object[] args) { lock (Lines) Lines.Add(level + " " + string.Format(format, args)); }
            /// <summary>
            /// Returns a copy taken under the same lock, so a test can inspect the lines while
            /// logging goes on.
            /// </summary>
            public string[] Snapshot() { lock (Lines) return Lines.ToArray(); }
            /// <summary>
            /// Every locator lookup, like every GetLogger call, returns this same Recorder.
            /// </summary>
            protected override object DoGetInstance(Type serviceType, string key) => this;
            protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => new[] { this };
            public ILogger GetLogger(Type type) => this;
            public void DebugFormat(string format, params object[] args) => Add("Debug", format, args);
            public void InfoFormat(string format, params object[] args) => Add("Info", format, args);
            public void WarnFormat(string format, params object[] args) => Add("Warn", format, args);
            public void ErrorFormat(string format, params object[] args) => Add("Error", format, args);
            public void FatalFormat(string format, params object[] args) => Add("Fatal", format, args);
            public void Error(string message) => Add("Error", "{0}", new object[] { message });
            public void Error(string message, Exception exception) => Add("Error", "{0} {1}", new object[] { message, exception });
        }

        /// <summary>
        /// Sleeps 60 ms so the logged time is at least 50 ms. A null b counts as length 0, so
        /// Add(2, null) returns 2.
        /// </summary>
        public static int Add(int a, string b) { Thread.Sleep(60); return a + (b ?? "").Length; }
        public static void Boom() { throw new InvalidOperationException("boom"); }
        /// <summary>
        /// Returns the given task unchanged, so the aspect sees a Task return value whose
        /// completion the test controls.
        /// </summary>
        public static Task<int> LaterAsync(Task<int> task) => task;

        /// <summary>
        /// The full type name plus a dot, which is the prefix the aspect writes before each method
        /// name.
        /// </summary>
        const string Name = "ReadinessTool.Tests.LoggingAspectTests.";

        /// <summary>Calls the body as the weaver's wrapper does, after RuntimeInitialize with a recording locator.</summary>
        static object Woven(Recorder log, string method, Func<object> body, params object[] arguments)
        {
            var aspect = new GeneralLogginigAspect(LogLevel.Info);
            MethodInfo info = typeof(LoggingAspectTests).GetMethod(method);
            // Set before RuntimeInitialize so that whatever the aspect resolves through
            // ServiceLocator is this Recorder.
            ServiceLocator.SetLocatorProvider(() => log);
            aspect.RuntimeInitialize(info);
            // No instance is passed because the methods are static. These arguments are the values
            // the Enter line prints.
            var args = new MethodExecutionArgs(null, new Arguments(arguments)) { Method = info };
            aspect.OnEntry(args);
            try
            {
                args.ReturnValue = body();
                aspect.OnSuccess(args);
            }
            catch (Exception e)
            {
                args.Exception = e;
                aspect.OnException(args);
                // The aspect must leave the exception to be rethrown. The bare throw keeps the
                // original exception, so the caller's Assert.Throws sees it.
                Assert.Equal(FlowBehavior.RethrowException, args.FlowBehavior);
                throw;
            }
            finally
            {
                // OnExit runs whether the body succeeded or failed.
                aspect.OnExit(args);
            }
            return args.ReturnValue;
        }

        [Fact]
        public void SyncCallLogsEntryWithArgumentsAndSuccessWithTimeAndReturnValue()
        {
            var log = new Recorder();
            Assert.Equal(2, Woven(log, "Add", () => Add(2, null), 2, null));
            var lines = log.Snapshot();
            Assert.Equal(2, lines.Length);
            // The Enter line lists each parameter's type, name and value, with null written as
            // null.
            Assert.Equal("Info Enter " + Name + "Add(Int32 a=2, System.String b=null) ", lines[0]);
            var success = System.Text.RegularExpressions.Regex.Match(lines[1], "^Info Success " + Name + @"Add, Time taken (\d+), Return value : 2$");
            Assert.True(success.Success, lines[1]);
            // The 60 ms sleep bounds the reported time from below, and 5000 leaves room for a slow
            // machine.
            Assert.InRange(long.Parse(success.Groups[1].Value), 50, 5000);
        }

        [Fact]
        public void ExceptionIsLoggedAtErrorRethrownAndTheCallFails()
        {
            var log = new Recorder();
            Assert.Throws<InvalidOperationException>(() => Woven(log, "Boom", () => { Boom(); return null; }));
            var lines = log.Snapshot();
            // The three lines are Enter, then the exception at Error, then Fail at Info with no
            // return value.
            Assert.Equal(3, lines.Length);
            Assert.Equal("Info Enter " + Name + "Boom()", lines[0]);
            Assert.StartsWith("Error Exception " + Name + "Boom(): InvalidOperationException:System.InvalidOperationException: boom", lines[1]);
            Assert.Matches("^Info Fail " + Name + @"Boom, Time taken \d+$", lines[2]);
        }

        [Fact]
        public void AsyncCallIsLoggedWhenItsTaskEnds()
        {
            var log = new Recorder();
            var done = new TaskCompletionSource<int>();
            Woven(log, "LaterAsync", () => LaterAsync(done.Task), done.Task);
            // The task is still pending, so only the Enter line exists so far.
            Assert.Single(log.Snapshot());
            done.SetResult(7);
            // The Success line appears only after SetResult runs, so the test waits up to five
            // seconds for it.
            Assert.True(SpinWait.SpinUntil(() => log.Snapshot().Length == 2, 5000));
            Assert.Matches("^Info Success " + Name + @"LaterAsync, Time taken \d+, Return value : 7$", log.Snapshot()[1]);

            var faulted = new TaskCompletionSource<int>();
            var failLog = new Recorder();
            Woven(failLog, "LaterAsync", () => LaterAsync(faulted.Task), faulted.Task);
            faulted.SetException(new IOException("gone"));
            Assert.True(SpinWait.SpinUntil(() => failLog.Snapshot().Length == 3, 5000));
            var lines = failLog.Snapshot();
            Assert.StartsWith("Error Exception " + Name + "LaterAsync(", lines[1]);
            // The fault is logged as an AggregateException that carries the inner "gone" message.
            Assert.Contains("AggregateException:", lines[1]);
            Assert.Contains("gone", lines[1]);
            Assert.StartsWith("Info Fail " + Name + "LaterAsync, Time taken ", lines[2]);
        }

        [Fact]
        public void ByLevelPicksTheLoggerMethodOfTheLevel()
        {
            var log = new Recorder();
            // Each value, including the unnamed 42, is logged through ByLevel with itself as the
            // format argument.
            foreach (var level in new[] { LogLevel.Fatal, LogLevel.Error, LogLevel.Warn, LogLevel.Info, LogLevel.Debug, (LogLevel)42 })
                log.ByLevel(level, "at {0}", level);
            // Each named level goes to its own method, and 42 falls back to Debug.
            Assert.Equal(new[] { "Fatal at Fatal", "Error at Error", "Warn at Warn", "Info at Info", "Debug at Debug", "Debug at 42" }, log.Snapshot());
        }
    }
}
