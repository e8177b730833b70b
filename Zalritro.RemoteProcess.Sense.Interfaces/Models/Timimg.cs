/*
 * Holds four optional timestamps for a request, each staying null until it is assigned.
 */
using System;

namespace Zalritro.RemoteProcess.Sense.Interfaces.Models
{
    public class Timimg
    {
        public DateTime? RequestHandled { get; set; }

        public DateTime? RequestHandling { get; set; }

        public DateTime? RequestSent { get; set; }

        public DateTime? ResponseRecieved { get; set; }
    }
}
