/*
 * Runs self-test delegates in parallel and collects one result per delegate. A thrown exception
 * becomes a failed result instead of escaping. ISelftest is the contract that every handler,
 * receiver, sender and service contract here extends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zalritro.PSM.Core.Interfaces.Selftests
{
    public static class SelfTestRunner
    {
        public static List<SelftestResult> RunTests(params Func<SelftestResult>[] testForRun)
        {
            List<SelftestResult> result = new List<SelftestResult>();


            // Results are added under a lock because List isn't thread-safe. Their order follows
            // completion, not input.
            Parallel.ForEach(testForRun, test =>
            {
                try
                {
                    var testResult = test();
                    lock (result)
                        result.Add(testResult);
                }
                catch (Exception ex)
                {
                    // The constructor's caller-derived name is replaced with the failing
                    // delegate's declaring type and method name.
                    var failedResult = new SelftestResult(String.Empty)
                    {
                        Status = false,
                        ExecutionTime = DateTime.UtcNow,
                        ThreadId = Thread.CurrentThread.ManagedThreadId,
                        Exception = ex,
                        Name = String.Format("{0}.{1}", test.Method.ReflectedType, test.Method.Name)
                    };
                    lock (result)
                        result.Add(failedResult);
                }
            });

            return result;
        }
    }

    public interface ISelftest
    {
        SelftestResult Selftest();
    }
}
