/*
 * Checks SelfTestRunner and SelftestResult with two delegates, one returning a passing result and
 * one throwing a shared IOException, so the failed result's exception can be matched by reference.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Zalritro.PSM.Core.Interfaces.Selftests;

namespace ReadinessTool.Tests
{
    public class SelftestTests
    {
        static readonly IOException Down = new IOException("down");

        static SelftestResult Passes() => new SelftestResult("passes");

        static SelftestResult Throws() => throw Down;

        [Fact]
        public void AThrowingTestBecomesAFailedResultWithItsException()
        {
            var results = SelfTestRunner.RunTests(Passes, Throws);
            Assert.Equal(2, results.Count);
            Assert.True(results.Single(r => r.Name == "passes").Status);
            // The throwing test's failed result is named after the delegate's method, in full.
            var failed = results.Single(r => r.Name == "ReadinessTool.Tests.SelftestTests.Throws");
            Assert.False(failed.Status);
            Assert.Same(Down, failed.Exception);
        }

        [Fact]
        public void OneFailureFailsTheWhole()
        {
            var whole = new SelftestResult().AddTest(Passes, Passes);
            // Built without a name, the result takes the full name of the method that created it.
            Assert.Equal("ReadinessTool.Tests.SelftestTests.OneFailureFailsTheWhole", whole.Name);
            Assert.True(whole.Status);
            Assert.Equal(2, whole.InnerResults.Count);

            // AddTest and AddTestResult return the result itself so calls chain, and the throwing
            // test alone turns the whole Status false.
            whole.AddTest(Throws).AddTestResult(new SelftestResult("passes later"));
            Assert.False(whole.Status);
            Assert.Equal(4, whole.InnerResults.Count);
            Assert.Throws<ArgumentNullException>(() => whole.AddTestResult(null));
        }
    }
}
