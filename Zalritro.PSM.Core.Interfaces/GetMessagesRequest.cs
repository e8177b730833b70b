/*
 * Batch get request whose only setting is MaxNumberOfMessages, which stays zero unless set.
 */
using System;

namespace Zalritro.PSM.Core.Interfaces
{
    public class GetMessagesRequest
    {
        public int MaxNumberOfMessages { get; set; }


        public override String ToString()
        {
            return String.Format("MaxNumberOfMessages = {0}", MaxNumberOfMessages);
        }
    }
}
