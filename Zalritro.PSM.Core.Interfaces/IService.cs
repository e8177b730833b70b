/*
 * Defines the lifecycle of a named service: five states, one event per state, concurrency and
 * read-count limits, and Start and Stop returning success. ServiceBase.ChangeState raises the
 * event that matches each new state.
 */
using System;
using Zalritro.PSM.Core.Interfaces;
using Zalritro.PSM.Core.Interfaces.Selftests;

namespace Zalritro.PSM.Core.Interfaces
{
    public enum ServiceStatesEnum
    {
        Stopped,
        Started,
        Stopping,
        Starting,
        Faulted
    }

    public interface IService : Zalritro.PSM.Core.Interfaces.Selftests.ISelftest
    {
        string Name { get; set; }
        event EventHandler Started;

        event EventHandler Starting;

        event EventHandler Stopping;

        event EventHandler Stopped;

        event EventHandler<Exception> Faulted;

        int MaxConcurrentThreads { get; set; }
        int MaxReadMessageCount { get; set; }
        ServiceStatesEnum State { get; }
        bool Start();
        bool Stop();
    }

    public interface IServiceFactory
    {
        /// <summary>
        /// Builds a service from its name.
        /// </summary>
        IService CreateInstance(String serviceName);
    }
}
