/*
 * Request whose Body is an exception to send. ToString appends it after the Address.
 */
using System;

namespace Zalritro.PSM.Core.Interfaces
{
    public class SendExceptionRequest : MessageRequestBase
    {
        public Exception Body { get; set; }


        public override String ToString()
        {
            return base.ToString() + ", " + String.Format("Body = {0}", Body);
        }
    }
}
