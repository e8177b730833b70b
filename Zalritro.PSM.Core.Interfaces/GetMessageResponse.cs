/*
 * One received message, made of a Body of type T plus an id and a handle as strings. ToString
 * shows all three.
 */
using System;

namespace Zalritro.PSM.Core.Interfaces
{
    public class GetMessageResponse<T>
    {
        public String MessageHandle { get; set; }
        public String MessageId { get; set; }
        public T Body { get; set; }


        public override String ToString()
        {
            return String.Format("MessageId = {0}, MessageHandle = {1}, Body = {2}", MessageId, MessageHandle, Body);
        }
    }
}
