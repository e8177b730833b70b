using System;

namespace Zalritro.PSM.Core.Interfaces
{
    public class SendMessageResponse
    {
        /// <summary>
        /// Identifier that the send returns.
        /// </summary>
        public String MessageId { get; set; }

        /// <summary>
        /// Succeed unless the sender says otherwise.
        /// </summary>
        public MessageProcessingStatus Status { get; set; }

        public override String ToString()
        {
            return String.Format("MessageId = {0}", MessageId);
        }
    }
}
