/*
 * Builds a tree of self-test outcomes. Each node has a name, pass flag, time, thread and
 * exception, plus child results in a ConcurrentBag. AddTest runs delegates through SelfTestRunner
 * and feeds them to AddTestResult, which folds child failures into the parent's Status.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Zalritro.PSM.Core.Interfaces.Selftests
{
    public class SelftestResult
    {
        #region Properties

        public string Name { get; set; }
        public bool Status { get; set; }
        public DateTime ExecutionTime { get; set; }
        public int ThreadId { get; set; }
        public Exception Exception { get; set; }

        public ConcurrentBag<SelftestResult> InnerResults { get; private set; }

        #endregion

        #region Constructors

        public SelftestResult(String callerName = "")
        {
            if (String.IsNullOrEmpty(callerName))
            {
                // Frame 1 is the method that called this constructor. So a Selftest override
                // calling new SelftestResult(String.Empty) gets a name like "MyService.Selftest".
                var method = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod();
                Name = string.Format("{0}.{1}", method.ReflectedType, method.Name);
            }
            else
            {
                Name = callerName;
            }

            Status = true;
            InnerResults = new ConcurrentBag<SelftestResult>();
        }

        #endregion

        #region Methods

        public SelftestResult AddTest(params Func<SelftestResult>[] testForRun)
        {
            if (testForRun == null)
            {
                // A null array is ignored and the result is returned unchanged.
                return this;
            }

            return AddTestResult(SelfTestRunner.RunTests(testForRun).ToArray());
        }


        public SelftestResult AddTestResult(params SelftestResult[] results)
        {
            if (results == null)
                throw new ArgumentNullException("Result parameter can't be null");

            foreach (var result in results)
            {
                // Failure is sticky: one failed child sets Status to false, and nothing here sets
                // it back. A null element throws NullReferenceException.
                if (!result.Status)
                    Status = false;

                // Each child's time and thread are overwritten with this moment and thread,
                // replacing what SelfTestRunner recorded.
                result.ExecutionTime = DateTime.UtcNow;
                result.ThreadId = Thread.CurrentThread.ManagedThreadId;

                InnerResults.Add(result);
            }

            ExecutionTime = DateTime.UtcNow;
            ThreadId = Thread.CurrentThread.ManagedThreadId;

            return this;
        }


        public override String ToString()
        {
            return String.Format("Name = {0}, Status = {1}, ExecutionTime = {2}, ThreadId = {3}, Exception = {4}", Name, Status, ExecutionTime, ThreadId, Exception);
        }

        #endregion

    }
}
