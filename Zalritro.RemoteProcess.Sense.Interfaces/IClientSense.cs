/*
 * Defines a client contract that sends a SendRequest and returns a SendResponse, either blocking
 * or as a task.
 */
using Zalritro.RemoteProcess.Sense.Interfaces.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Zalritro.RemoteProcess.Sense.Interfaces
{
    public interface IClientSense
    {
        SendResponse Send(SendRequest request);

        /// <summary>
        /// Callers may omit the token, since it defaults to none.
        /// </summary>
        Task<SendResponse> SendAsync(SendRequest request, CancellationToken cancellationToken = default(CancellationToken));
    }
}
