/*
 * Builds and parses the two-byte payload of a hop table request: the table id in the low two bits
 * of the first byte, then the index of the first hop channel wanted. The parameterless constructor
 * sets the subtype.
 */
using System.Collections.Generic;

namespace Gdl90.LorvoRo
{
    public class RequestHopTableMessage : Message
    {
        public HopTableType tableID { get; set; }
        public byte firstHopChannelRequested;

        public override byte[] lorvoroPayload
        {
            get
            {
                List<byte> list = new List<byte>();
                byte val = 0;
                val |= (byte)((byte)tableID & 3);
                list.Add(val);
                list.Add(firstHopChannelRequested);
                return list.ToArray();
            }
            set
            {
                // The upper six bits of the first byte are ignored on decode.
                tableID = (HopTableType)(value[0] & 3);
                firstHopChannelRequested = value[1];
            }
        }

        public RequestHopTableMessage()
        {
            MessageSubtype = SubType.REQUEST_HOPTABLE;
            return;
        }

        public RequestHopTableMessage(Message message) : base(message) { }
    }
}
