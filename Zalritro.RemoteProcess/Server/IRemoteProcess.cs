using System;

namespace Zalritro.RemoteProcess.Server
{
    /// <summary>
    /// Callers must dispose each instance they get from the factory.
    /// </summary>
    public interface IRemoteProcess : IDisposable
    {
        string Name { get; }
        string Application { get; }
        string Version { get; }

        /// <summary>
        /// call the engine process method
        /// </summary>
        ExecuteResponse Execute(ExecuteRequest request);
    }
}
