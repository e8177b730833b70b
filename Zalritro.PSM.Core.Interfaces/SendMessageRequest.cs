/*
 * Request carrying a typed Body to send. ToString appends it after the Address.
 */
using System;

namespace Zalritro.PSM.Core.Interfaces
{
    public class SendMessageRequest<T> : MessageRequestBase
    {
        public T Body { get; set; }


        public override String ToString()
        {
            return base.ToString() + ", " + String.Format("Body = {0}", Body);
        }
    }
}
