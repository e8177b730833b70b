using System;
using CommonServiceLocator;
using Obvivan.Logging;
using Obvivan.Logging.Interfaces;
using Xunit;
using Zalritro.RemoteProcess.Client;
using Zalritro.RPM.Client.Factory;

namespace ReadinessTool.Tests
{
    /// <summary>ServiceFactory and its client factories over the regions of tests/App.config, and CommunicationTester.</summary>
    [Collection("PSM config")]
    public class ServiceFactoryTests
    {
        [Fact]
        public void RegionsEachGetTheirOwnConfiguredClient()
        {
            Assert.Equal(new[] { "IL", "US" }, ServiceFactory.Instance.GetRegions());
            Assert.Equal("IL", ServiceFactory.Instance.CurrentRegion);

            var il = MessageHandlerFactory.GetClient("IL");
            Assert.IsType<RemoteProcessClient>(il);
            Assert.Same(il, MessageHandlerFactory.GetClient("IL"));
            Assert.NotSame(il, MessageHandlerFactory.GetClient("US"));
            Assert.Null(MessageHandlerFactory.GetClient("il"));
            Assert.Null(SddClientFactory.GetClient("EU"));

            // Other tests set the global locator too: cleared, a factory made as Instance makes it gets it, a later one keeps it.
            ServiceLocator.SetLocatorProvider(null);
            Activator.CreateInstance(typeof(ServiceFactory), true);
            var locator = ServiceLocator.Current;
            Assert.IsType<Log4NetLoggingProvider>(locator.GetInstance<ILoggingProvider>());
            Activator.CreateInstance(typeof(ServiceFactory), true);
            Assert.Same(locator, ServiceLocator.Current);
        }

        [Fact]
        public void CommunicationTesterReturnsTheRegionWhoseServerIsNotAnswering()
        {
            var server = Psm.Server("IL");
            try
            {
                Assert.Equal(new[] { "US" }, CommunicationTester.TestCommunicationForAllRegions(7, "customer-1"));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
