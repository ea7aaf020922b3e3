/*
 * Encodes and decodes a hop table report payload: a four-byte header (table id in the low two bits
 * of the first byte, total channel count, channel count in this message, first channel index),
 * then eight bytes per hop entry. Each entry holds a frequency and a sync word, each written with
 * BitConverter in host byte order. The parameterless constructor sets the subtype and preloads
 * blank entries. The Message-copy constructor adds none.
 */
using System;
using System.Collections.Generic;

namespace Gdl90.LorvoRo
{
    public class HopTableReportMessage : Message
    {
        public const int MAX_NUM_HOPTABLE_ENTRIES = 50;
        public const int MAX_NUM_HOP_ENTRIES_PER_MSG = 25;

        public HopTableType tableID { get; set; }
        public byte totalNumHopChannels;
        public byte numHopChannelsInMsg;
        public byte firstHopChannelIndex;
        public List<HopEntry> hopTable = new List<HopEntry>();

        public class HopEntry
        {
            public UInt32 frequency_hz { get; set; }
            public UInt32 syncWord { get; set; }
        }

        public override byte[] lorvoroPayload
        {
            get
            {
                List<byte> list = new List<byte>();
                byte val = 0;
                // Only the low two bits of the table id are kept, so the other six bits of the
                // first byte are always zero.
                val |= (byte)((byte)tableID & 3);
                list.Add(val);
                list.Add(totalNumHopChannels);
                list.Add(numHopChannelsInMsg);
                list.Add(firstHopChannelIndex);
                // The number of entries written follows hopTable's size, not numHopChannelsInMsg.
                // With the 25 entries the constructor adds, the payload is 4 + 25 × 8 = 204 bytes.
                foreach (HopEntry entry in hopTable)
                {
                    list.AddRange(BitConverter.GetBytes(entry.frequency_hz));
                    list.AddRange(BitConverter.GetBytes(entry.syncWord));
                }
                return list.ToArray();
            }
            set
            {
                tableID = (HopTableType)(value[0] & 3);
                totalNumHopChannels = value[1];
                numHopChannelsInMsg = value[2];
                firstHopChannelIndex = value[3];
                int index = 4;
                // Reads numHopChannelsInMsg entries starting at byte 4 and appends them to
                // hopTable, keeping entries already in the list. A count of 3 reads bytes 4 to 27.
                for (int i = 0; i < numHopChannelsInMsg; i++)
                {
                    HopEntry entry = new HopEntry();
                    entry.frequency_hz = BitConverter.ToUInt32(value, index);
                    index += 4;
                    entry.syncWord = BitConverter.ToUInt32(value, index);
                    index += 4;
                    hopTable.Add(entry);
                }
            }
        }

        public HopTableReportMessage()
        {
            MessageSubtype = SubType.HOPTABLE_REPORT;
            for (int i = 0; i < MAX_NUM_HOP_ENTRIES_PER_MSG; i++)
            {
                hopTable.Add(new HopEntry());
            }
            return;
        }

        public HopTableReportMessage(Message message) : base(message) { }
    }

}
