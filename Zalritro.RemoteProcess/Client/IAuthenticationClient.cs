/*
 * Client contract for authenticating and renewing by binary fingerprint alone, each with a
 * blocking and a Task-returning form, both returning an AuthenticationResponse that carries a
 * token and timeout.
 */
using Zalritro.RemoteProcess.Data;
using Zalritro.RemoteProcess.Messaging.ResponseTypes;
using System.Threading.Tasks;

namespace Zalritro.RemoteProcess.Client
{
    public interface IAuthenticationClient
    {
        AuthenticationResponse Authenticate(BinaryFingerprint binaryFingerprint);
        Task<AuthenticationResponse> AuthenticateAsync(BinaryFingerprint binaryFingerprint);

        AuthenticationResponse Renew(BinaryFingerprint binaryFingerprint);
        Task<AuthenticationResponse> RenewAsync(BinaryFingerprint binaryFingerprint);
    }
}
