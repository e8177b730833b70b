/*
 * Creates an IRemoteProcess for a given service name.
 */
using System;

namespace Zalritro.RemoteProcess.Server
{
   public interface IRemoteProcessFactory 
   {
      IRemoteProcess CreateInstance(String serviceName);
   }
}
