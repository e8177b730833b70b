/*
 * Holds a non-empty list of IService instances, fans Start, Stop and Selftest out to each of them
 * in list order, and attaches this container's handlers to their events. The constructor checks
 * the list, stores it and subscribes at once, so handlers are attached before any caller can reach
 * Start. Start and Stop absorb each service's exception so the remaining services are still
 * reached, and Selftest gathers every service's self-test into one result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Interfaces.Monitoring;
using Zalritro.PSM.Core.Interfaces.Selftests;

namespace Zalritro.PSM.Core.Container
{
    
    public class ServiceContainer
    {
        private readonly ServiceContainerConfigSection _config;
        private List<IService> container;

        public List<IService> Container {
            get { return this.container; }
            private set { this.container = value; }
        }

        /// <summary>
        /// An empty list is rejected with the same ArgumentNullException as a null one; config is
        /// stored without any check.
        /// </summary>
        public ServiceContainer(ServiceContainerConfigSection config, List<IService> container)  {
            if (container == null || !container.Any())
            {
                throw new ArgumentNullException("container", "value can't be null or empty");
            }
            
            this._config = config;

            this.Container = container;
            SubscribeOnEvents(this.Container);
        }

        #region IService

        /// <summary>
        /// A service that throws is skipped silently and later services still get Start; the caller
        /// learns nothing of the failure.
        /// </summary>
        public void Start() {
            foreach (var s in this.Container) {
                try {
                    s.Start();
                } catch { }
            }
        }

        /// <summary>
        /// Stops in the same order as Start, not in reverse, again swallowing each exception.
        /// </summary>
        public void Stop() {
            foreach (var s in this.Container)
            {
                try
                {
                    s.Stop();
                } catch { } 
            }
        }

        public SelftestResult Selftest()
        {
            var res = new SelftestResult("");

            foreach (var s in this.Container)
            {
                // The delegate binds to the current service when it is created, so each added test
                // targets its own service.
                var service = s;
                res.AddTest(service.Selftest);
            }


            return res;
        }

        #endregion

        /// <summary>
        /// A service listed twice gets every handler attached twice, and each of its events then
        /// reaches the handler twice.
        /// </summary>
        private void SubscribeOnEvents(List<IService> container)
        {
            foreach (var s in this.Container)
            {
                s.Started += service_Started;
                s.Starting += service_Starting;
                s.Stopped += service_Stopped;
                s.Stopping += service_Stopping;
                s.Faulted += service_Faulted;

                // Only services that also implement IServiceMonitoring get the two message
                // handlers.
                if (s is IServiceMonitoring)
                {
                    var monitoring = s as IServiceMonitoring;
                    monitoring.OnMessageReceived += serviceMonitoring_OnMessageReceived;
                    monitoring.MessageHandlingFailed += serviceMonitoring_MessageHandlingFailed;
                }
            }
        }

        /// <summary>
        /// Mirrors SubscribeOnEvents handler for handler; removing a delegate that was never
        /// attached leaves the event unchanged.
        /// </summary>
        private void UnsubscribeOfEvents(List<IService> container)
        {
            foreach (var s in this.Container)
            {
                s.Started -= service_Started;
                s.Starting -= service_Starting;
                s.Stopped -= service_Stopped;
                s.Stopping -= service_Stopping;
                s.Faulted -= service_Faulted;

                if (s is IServiceMonitoring)
                {
                    var monitoring = s as IServiceMonitoring;
                    monitoring.OnMessageReceived -= serviceMonitoring_OnMessageReceived;
                    monitoring.MessageHandlingFailed -= serviceMonitoring_MessageHandlingFailed;
                }
            }
        }

        #region Events

        private void service_Faulted(object sender, Exception e)
        {
            
        }

        private void service_Stopping(object sender, EventArgs e)
        {
            
        }

        private void service_Stopped(object sender, EventArgs e)
        {
            
        }

        private void service_Starting(object sender, EventArgs e) 
        {
           
        }

        private void service_Started(object sender, EventArgs e)
        {
           
        }

        private void serviceMonitoring_MessageHandlingFailed(object sender, Exception e)
        {
            
        }

        private void serviceMonitoring_OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            
        }

        #endregion
    }

}
