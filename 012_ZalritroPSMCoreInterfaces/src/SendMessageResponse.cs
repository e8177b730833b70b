using System;

namespace Zalritro.PSM.Core.Interfaces
{
    public class SendMessageResponse
    {
        /// <summary>
        /// Identifier that the send returns.
        /// </summary>
        public String MessageId { get; set; }

        public override String ToString()
        {
            return String.Format("MessageId = {0}", MessageId);
        }
    }
}
