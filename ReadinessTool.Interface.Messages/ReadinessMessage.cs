/*
 * An RPC request carrying a site name, region, buffer text, exception text and a list of earlier
 * messages of the same type, which ToString renders as one comma-separated key=value line.
 */
using System.Collections.Generic;
using Zalritro.Messaging.RPC;

namespace ReadinessTool.Interface.Messages
{
    [System.Serializable]
    public class ReadinessMessage : RpcRequest
    {
        public string SiteName { get; set; }
        public List<ReadinessMessage> LastMessages { get; set; }
        public string MessageException { get; set; }
        public string Buffer { get; set; }
        public string Region { get; set; }

        public override string ToString()
        {
            // Without a Header, TrackID and RoundTrip print empty; otherwise RoundTrip is
            // ResponseRecieved minus RequestSent in milliseconds (sent 10.000 s, received 10.250 s
            // gives 250). Doubled braces print literal braces around Source, and a null
            // MessageException prints none.
            return Header == null
                ? string.Format("TrackID=,Source={{{0}}},SiteName={1},RoundTrip=,,Exception={2},Region={3}", Source, SiteName, MessageException ?? "none", Region)
                : string.Format("TrackID={0},Source={{{1}}},SiteName={2},RoundTrip={3},{4},Exception={5},Region={6}", Header.TrackId, Source, SiteName, (Header.Timing.ResponseRecieved - Header.Timing.RequestSent).TotalMilliseconds, Header.Timing, MessageException ?? "none", Region);
        }
    }
}
