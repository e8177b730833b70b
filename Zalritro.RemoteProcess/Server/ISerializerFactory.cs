/*
 * Creates an ISerializer for a given service name.
 */
using System;

namespace Zalritro.RemoteProcess.Server
{
    public interface ISerializerFactory
    {
        ISerializer CreateInstance(String serviceName);
    }
}
