/*
 * Client contract for activation by technician credentials, serial and binary fingerprint, each
 * with a blocking and a Task-returning form that yield an ActivationResponse.
 */
using Zalritro.RemoteProcess.Data;
using Zalritro.RemoteProcess.Messaging.ResponseTypes;
using System.Threading.Tasks;

namespace Zalritro.RemoteProcess.Client
{
    public interface IActivationClient
    {
        ActivationResponse Activate(Credentials technicianCredentials, string serial, BinaryFingerprint binaryFingerprint);
        Task<ActivationResponse> ActivateAsync(Credentials technicianCredentials, string serial, BinaryFingerprint binaryFingerprint);

        /// <summary>
        /// Deactivation takes no serial, only the credentials and the fingerprint.
        /// </summary>
        ActivationResponse Deactivate(Credentials technicianCredentials, BinaryFingerprint binaryFingerprint);
        Task<ActivationResponse> DeactivateAsync(Credentials technicianCredentials, BinaryFingerprint binaryFingerprint);
    }
}
