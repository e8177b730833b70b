/*
 * Event data for a receipt. It holds how many messages arrived and prints that count in ToString.
 */
using System;

namespace Zalritro.PSM.Core.Interfaces.Monitoring
{
    public class MessageReceivedEventArgs:EventArgs
    {
        public int CountReceivedMessages { get; set; }

        public override string ToString()
        {
            return String.Format("MessageReceivedEventArgs CountReceivedMessages:{0}", CountReceivedMessages);
        }
    }
}
