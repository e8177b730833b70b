using Zalritro.RemoteProcess.SDD.Interfaces.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Zalritro.RemoteProcess.SDD.Interfaces
{
    /// <summary>
    /// Client contract for saving and fetching SDD definitions remotely. Each call has a blocking
    /// and an async form; async forms take an optional cancellation token that defaults to none, so
    /// callers may omit it.
    /// </summary>
    public interface ISddClient
    {
        /// <summary>
        /// Sends a put request with an SDD definition to be saved
        /// </summary>
        /// <param name="request">The request data</param>
        /// <returns>A response detailing the success of the request</returns>
        PutResponse Put(PutRequest request);

        /// <summary>
        /// Async version of Put
        /// </summary>
        Task<PutResponse> PutAsync(PutRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sends a get template request to fetch an SDD definition
        /// </summary>
        /// <param name="request">The request data</param>
        /// <returns>An SDD definition</returns>
        GetTemplateResponse GetTemplate(GetTemplateRequest request);

        /// <summary>
        /// Async version of GetTemplate
        /// </summary>
        Task<GetTemplateResponse> GetTemplateAsync(GetTemplateRequest request, CancellationToken cancellationToken = default);
    }
}
