/*
 * Common base for requests, carrying the target Address and printing it in ToString.
 */
using System;

namespace Zalritro.PSM.Core.Interfaces
{
    public abstract class MessageRequestBase
    {
        public String Address { get; set; }


        public override String ToString()
        {
            return String.Format("Address = {0}", Address);

        }
    }
}
