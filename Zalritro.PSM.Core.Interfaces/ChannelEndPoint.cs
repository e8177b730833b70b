/*
 * Holds a channel's address template and the address built from it. The base address must be set
 * before SetChannelAddress formats it.
 */
using System;

namespace Zalritro.PSM.Core.Interfaces
{
    public class ChannelEndPoint
    {
        public String Address { get; private set; }
        public String BaseAddress { get; private set; }


        public virtual void SetChannelAddress(params object[] parameters)
        {
            // Uses composite formatting, so BaseAddress "q-{0}" with argument 7 gives "q-7".
            Address = string.Format(BaseAddress, parameters);
        }


        public virtual void SetChannelBaseAddress(String baseAddress)
        {
            BaseAddress = baseAddress;
        }


        public override String ToString()
        {
            return String.Format("Address = {0}, BaseAddress = {1}", Address, BaseAddress);
        }

    }
}
