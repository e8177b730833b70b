/*
 * Reports whether a send succeeded, and any error message text.
 */
namespace Zalritro.RemoteProcess.Sense.Interfaces.Models
{
    public class SendResponse
    {
        public bool IsSuccessful { get; set; }

        public string ErrorMessage { get; set; }
    }
}
