/*
 * Defines LorvoRo payload formats for masked hop tables and transmit/receive channel masks: a
 * request and a configuration-data message for each. Every class serializes its fields in the
 * lorvoroPayload getter with the format version as byte 0, and three of them parse bytes back in
 * the setter. Hop-table data travels in chunks of at most 21 nine-byte entries, placed by a first
 * index within a table of up to 50 entries. The masks pack up to 50 enable flags per direction
 * into bitfields, filled from the most significant bit down.
 */
using System;
using System.Collections.Generic;

namespace Gdl90.LorvoRo
{
    /// <summary>
    /// Requests part of a hop table. The three-byte payload is version, table id and the first
    /// channel wanted.
    /// </summary>
    public class MaskedHopTableRequestMessage : Message
    {
        public byte messageFormatVersion { get; set; }
        public HopTableType tableID { get; set; }
        public byte firstHopChannelRequested;

        public override byte[] lorvoroPayload
        {
            get
            {
                List<byte> list = new List<byte>();
                byte val = 0;
                val = messageFormatVersion;
                list.Add(val);
                // Only the low two bits of tableID are sent, so table type values above 3 collapse
                // onto 0 to 3.
                val = (byte)((byte)tableID & 3);
                list.Add(val);
                list.Add(firstHopChannelRequested);
                return list.ToArray();
            }
            set
            {
                // Needs at least three bytes, otherwise IndexOutOfRangeException is thrown. Extra
                // bytes are ignored.
                messageFormatVersion = value[0];
                tableID = (HopTableType)(value[1] & 3);
                firstHopChannelRequested = value[2];
            }
        }

        public MaskedHopTableRequestMessage()
        {
            MessageSubtype = SubType.MASKED_HOPTABLE_REQUEST;
            messageFormatVersion = 1;
            return;
        }

        public MaskedHopTableRequestMessage(Message message) : base(message) { }
    }

    /// <summary>
    /// Carries one chunk of a masked hop table. totalNumHopChannels gives the full table size, and
    /// firstHopChannelIndex and numHopChannelsInMsg place this chunk's entries within it.
    /// </summary>
    public class MaskedHopTableCfgDataMessage : Message
    {
        public const int MAX_NUM_HOPTABLE_ENTRIES = 50;
        public const int MAX_NUM_HOP_ENTRIES_PER_MSG = 21;

        public byte messageFormatVersion { get; set; }
        public HopTableType tableID { get; set; }
        public byte totalNumHopChannels;
        public byte numHopChannelsInMsg;
        public byte firstHopChannelIndex;
        public List<MaskedHopEntry> hopTable = new List<MaskedHopEntry>();

        public class MaskedHopEntry
        {
            public UInt32 frequency_hz { get; set; }
            public UInt32 syncWord { get; set; }
            public bool txEnable { get; set; }
            public bool rxEnable { get; set; }
        }

        public override byte[] lorvoroPayload
        {
            get
            {
                List<byte> list = new List<byte>();
                byte val = 0;
                val = messageFormatVersion;
                list.Add(val);
                val = (byte)((byte)tableID & 3);
                list.Add(val);
                list.Add(totalNumHopChannels);
                // numHopChannelsInMsg is written as stored, independent of hopTable.Count. The
                // caller must keep the two equal or a reader will misplace entries.
                list.Add(numHopChannelsInMsg);
                list.Add(firstHopChannelIndex);
                foreach (MaskedHopEntry entry in hopTable)
                {
                    // BitConverter uses the machine's byte order, which is little-endian on common
                    // platforms, for both 32-bit fields.
                    list.AddRange(BitConverter.GetBytes(entry.frequency_hz));
                    list.AddRange(BitConverter.GetBytes(entry.syncWord));
                    // Flag byte: bit 4 (value 16) marks transmit enabled and bit 0 marks receive
                    // enabled. Both enabled gives 17.
                    val = 0;
                    if (entry.txEnable)
                    {
                        val = 16;
                    }
                    if (entry.rxEnable)
                    {
                        val |= 1;
                    }
                    list.Add(val);
                }
                return list.ToArray();
            }
            set
            {
                messageFormatVersion = value[0];
                tableID = (HopTableType)(value[1] & 3);
                totalNumHopChannels = value[2];
                numHopChannelsInMsg = value[3];
                firstHopChannelIndex = value[4];
                int index = 5;
                // Rejects chunks that do not fit the 50-entry table. For example, a first index of
                // 40 with 15 entries gives 55 and is rejected, while 29 with 21 gives exactly 50
                // and is accepted.
                if (numHopChannelsInMsg > MAX_NUM_HOP_ENTRIES_PER_MSG ||
                    firstHopChannelIndex > (MAX_NUM_HOPTABLE_ENTRIES - 1) ||
                    (firstHopChannelIndex + numHopChannelsInMsg) > MAX_NUM_HOPTABLE_ENTRIES ||
                    (totalNumHopChannels > MAX_NUM_HOPTABLE_ENTRIES))
                {
                    // This is a malformed message. Reset to known state.
                    numHopChannelsInMsg = 0;
                    // The header fields are reset before throwing, but hopTable keeps whatever
                    // entries it held.
                    firstHopChannelIndex = 0;
                    totalNumHopChannels = 0;
                    tableID = HopTableType.Static;
                    messageFormatVersion = 0;
                    throw new ArgumentException("Invalid indices in message");
                }
                // Parsed entries are appended to hopTable without clearing it first. The value
                // must hold at least 5 + 9 * numHopChannelsInMsg bytes, or BitConverter or
                // indexing throws partway through the loop.
                for (int i = 0; i < numHopChannelsInMsg; i++)
                {
                    MaskedHopEntry entry = new MaskedHopEntry();
                    entry.frequency_hz = BitConverter.ToUInt32(value, index);
                    index += 4;
                    entry.syncWord = BitConverter.ToUInt32(value, index);
                    index += 4;
                    entry.txEnable = (value[index] & 16) == 16;
                    entry.rxEnable = (value[index] & 1) == 1;
                    index++;
                    hopTable.Add(entry);
                }
            }
        }

        /// <summary>
        /// Pre-fills a full chunk of 21 default entries: frequency 0, sync word 0, and both flags
        /// false.
        /// </summary>
        public MaskedHopTableCfgDataMessage()
        {
            MessageSubtype = SubType.MASKED_HOPTABLE_CFG_DATA;
            messageFormatVersion = 1;
            for (int i = 0; i < MAX_NUM_HOP_ENTRIES_PER_MSG; i++)
            {
                hopTable.Add(new MaskedHopEntry());
            }
            return;
        }

        public MaskedHopTableCfgDataMessage(Message message) : base(message) { }
        /// <summary>
        /// Stores the raw bytes as Payload under the Lorvoro id and this subtype. No fields are set
        /// here.
        /// </summary>
        public MaskedHopTableCfgDataMessage(List<byte> list)
        {
            MessageId = Id.Lorvoro;
            MessageSubtype = Message.SubType.MASKED_HOPTABLE_CFG_DATA;
            Payload = list.ToArray();
        }
    }

    public class TxRxMaskRequestMessage : Message
    {
        public byte messageFormatVersion;
        public override byte[] lorvoroPayload
        {
            get
            {
                // The payload is just the format version byte.
                List<byte> list = new List<byte>();
                list.Add(messageFormatVersion);
                return list.ToArray();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public TxRxMaskRequestMessage()
        {
            MessageSubtype = SubType.TXRXMASK_REQUEST;
            messageFormatVersion = 1;
            return;
        }

        public TxRxMaskRequestMessage(Message message) : base(message) { }
    }

    /// <summary>
    /// Sets the transmit and receive channel masks together with an operating mode.
    /// </summary>
    public class TxRxMaskCfgDataMessage : Message
    {
        public enum TXRXMASK_MODE : byte
        {
            TXRXMASK_MODE_STANDBY = 0, /*<< Standby mode - no override, no static - transmission disabled. Relies on Config channel override. */
            TXRXMASK_MODE_STATIC,      /*<< Relies on Static mask. */
            TXRXMASK_MODE_OVERRIDE,    /*<< Relies on this message for operation. */
            TXRXMASK_MODE_SNIFFER_STATIC,  /*<< Relies on Static mask, Sniffer channels - listen only. */
            TXRXMASK_MODE_SNIFFER_OVERRIDE, /*<< Relies on this mask override, Sniffer channels - listen only. */
            TXRXMASK_MODE_COUNT, /*<< Number of modes supported. */
        };

        public const int MAX_NUM_HOPTABLE_ENTRIES = 50;
        public const int MAX_NUM_HOP_ENTRIES_PER_MSG = 25;

        public byte messageFormatVersion { get; set; }
        public TXRXMASK_MODE mode { get; set; }

        public List<MaskEntry> txMaskTable = new List<MaskEntry>();
        public List<MaskEntry> rxMaskTable = new List<MaskEntry>();
        public class MaskEntry
        {
            public bool enabled { get; set; }
        }

        public override byte[] lorvoroPayload
        {
            get
            {
                // Each direction gets a fixed 8-byte buffer, 64 bits, so a table longer than 64
                // entries would index past it and throw. The default 50 entries fill 7 bytes, and
                // only bits 7 and 6 of the seventh byte are used.
                byte[] txMaskBuf = new byte[8];
                byte[] rxMaskBuf = new byte[8];
                int bufIndex = 0;
                int bufBit = (8 - 1);
                foreach (MaskEntry entry in txMaskTable)
                {
                    if (entry.enabled)
                    {
                        // Entry i lands in byte i / 8 at bit 7 - i % 8. For example, entry 10 sets
                        // bit 5 of byte 1.
                        txMaskBuf[bufIndex] |= (byte)(1 << bufBit);
                    }
                    // The index only moves to the next byte after bit 0 has been used, and then
                    // the bit position restarts at 7.
                    bufIndex = (bufBit == 0) ? bufIndex + 1 : (bufIndex);
                    if (bufBit > 0)
                    {
                        bufBit = (bufBit - 1) % 8;
                    }
                    else
                    {
                        bufBit = (8 - 1);
                    }
                }
                bufIndex = 0;
                bufBit = (8 - 1);
                foreach (MaskEntry entry in rxMaskTable)
                {
                    if (entry.enabled)
                    {
                        rxMaskBuf[bufIndex] |= (byte)(1 << bufBit);
                    }
                    bufIndex = (bufBit == 0) ? bufIndex + 1 : (bufIndex);
                    if (bufBit > 0)
                    {
                        bufBit = (bufBit - 1) % 8;
                    }
                    else
                    {
                        bufBit = (8 - 1);
                    }
                }
                // Output is always 18 bytes: version, mode, 8 transmit mask bytes and 8 receive
                // mask bytes.
                List<byte> list = new List<byte>()
                {messageFormatVersion, (byte)mode};
                list.AddRange(txMaskBuf);
                list.AddRange(rxMaskBuf);
                return list.ToArray();
            }
            set
            {
                int index = 0;
                messageFormatVersion = value[index++];
                mode = (TXRXMASK_MODE)value[index++];
                int overflow = 0;
                // Reads only 7 of the 8 transmit bytes, 56 bits, and the overflow counter keeps
                // the first 50 of them. Entries are appended to txMaskTable without clearing it.
                for (int n = 0; n < 7; n++)
                {
                    for (int bit_pos = 8 - 1; bit_pos >= 0; bit_pos--)
                    {
                        if (overflow < MAX_NUM_HOPTABLE_ENTRIES)
                        {
                            MaskEntry entry = new MaskEntry();
                            try
                            {
                                // If value is too short, the exception is caught and printed, and
                                // the entry is still added with enabled false. Parsing continues
                                // with the next bit.
                                entry.enabled = ((value[n + index] & (1 << bit_pos)) != 0);
                            }
                            catch (Exception exc)
                            {
                                Console.WriteLine("Exception while setting TxRxMaskCfgDataMessage txMask payload: {0}", exc.ToString());
                            }
                            txMaskTable.Add(entry);
                        }
                        overflow++;
                    }
                }
                // Skips the full 8-byte transmit block, so the receive mask starts at offset 10
                // and the eighth transmit byte, at offset 9, is never read.
                index += 8;
                overflow = 0;
                for (int n = 0; n < 7; n++)
                {
                    for (int bit_pos = 8 - 1; bit_pos >= 0; bit_pos--)
                    {
                        if (overflow < MAX_NUM_HOPTABLE_ENTRIES)
                        {
                            MaskEntry entry = new MaskEntry();
                            try
                            {
                                entry.enabled = ((value[n + index] & (1 << bit_pos)) != 0);
                            }
                            catch (Exception exc)
                            {
                                Console.WriteLine("Exception while setting TxRxMaskCfgDataMessage rxMask payload: {0}", exc.ToString());
                            }
                            rxMaskTable.Add(entry);
                        }
                        overflow++;
                    }
                }
                index += 8;
            }
        }

        /// <summary>
        /// Builds 50 entries in each table, all enabled. This matches the 50 entries the setter
        /// produces when it parses a payload.
        /// </summary>
        public TxRxMaskCfgDataMessage()
        {
            MessageSubtype = SubType.TXRXMASK_CFG_DATA;
            messageFormatVersion = 1;
            mode = TXRXMASK_MODE.TXRXMASK_MODE_STANDBY;
            for (int i = 0; i < MAX_NUM_HOPTABLE_ENTRIES; i++)
            {
                MaskEntry entry = new MaskEntry();
                entry.enabled = true; //Should default all channels to enabled.
                txMaskTable.Add(entry);
                entry = new MaskEntry();
                entry.enabled = true;//Should default all channels to enabled.
                rxMaskTable.Add(entry);
            }
            return;
        }

        public TxRxMaskCfgDataMessage(Message message) : base(message) { }
    }

}
