/*
 * Encodes and decodes the radio-specific payload bytes for link statistics, advanced and test
 * configuration, and hop-table request and report messages. Every class sets its MessageSubtype in
 * the parameterless constructor, used when building an outgoing message, while the constructor
 * taking a Message hands it to the base for received traffic. Outgoing bytes are assembled in a
 * List<byte> by the lorvoroPayload getter, and incoming bytes are unpacked at fixed offsets by its
 * setter, so a class's getter and setter must agree on offsets and byte order. Node ids in link
 * statistics are big-endian, while the advanced configuration age-out uses BitConverter's platform
 * order.
 */
using System;
using System.Collections.Generic;

namespace Gdl90.LorvoRo
{
    public class LinkStatsMessage : Message
    {
        public LinkStatsMessage()
        {
            MessageSubtype = SubType.LINK_STATS;
        }

        public LinkStatsMessage(Message message)
            : base(message)
        {
        }

        public override byte[] lorvoroPayload
        {
            // Decodes a fixed layout: version at byte 0, firmware major, minor and build at 1 to
            // 3, local and remote node ids at 4 to 11, then 82 statistics bytes at 12 to 93. The
            // array must hold at least 94 bytes or the indexing or Array.Copy throws. Only the
            // setter is overridden here.
            set
            {
                int offset = 0;

                messageFormatVersion = value[offset++];
                fwMajor = value[offset++];
                fwMinor = value[offset++];
                fwBuild = value[offset++];

                // Big-endian assembly: bytes 00 00 12 34 give 0x1234, and a first byte of 0x80
                // yields 0x80000000 once narrowed to uint.
                localNodeId = (uint)(((value[offset + 0] << 24) & 0xFF000000) |
                                     ((value[offset + 1] << 16) & 0xFF0000) |
                                     ((value[offset + 2] << 8) & 0xFF00) |
                                     (value[offset + 3] << 0) & 0xFF);
                offset += 4;

                remoteNodeId = (uint)(((value[offset + 0] << 24) & 0xFF000000) |
                                     ((value[offset + 1] << 16) & 0xFF0000) |
                                     ((value[offset + 2] << 8) & 0xFF00) |
                                     (value[offset + 3] << 0) & 0xFF);
                offset += 4;

                // The block is copied into its own array so populate receives only the 82
                // statistics bytes, starting at index 0, without the 12 header bytes.
                byte[] stats = new byte[82];
                Array.Copy(value, offset, stats, 0, stats.Length);
                lorvoroStats.populate(stats);
            }
        }

        public byte messageFormatVersion { get; set; }

        public byte fwMajor;
        public byte fwMinor;
        public byte fwBuild;

        public uint localNodeId;

        public uint remoteNodeId;
        public LORVORO_STATS lorvoroStats = new LORVORO_STATS();
    }

    public class AdvancedConfigRequestMessage : Message
    {
        public AdvancedConfigRequestMessage()
        {
            MessageSubtype = SubType.ADVANCED_CONFIG_REQUEST;
            // New outgoing requests default to format version 1; the other constructor leaves it
            // at 0 until a payload is decoded.
            messageFormatVersion = 1;
        }

        public AdvancedConfigRequestMessage(Message message)
            : base(message)
        {
        }

        /// <summary>
        /// The payload is the single version byte; the setter reads only value[0], ignores any
        /// further bytes and throws on an empty array.
        /// </summary>
        public override byte[] lorvoroPayload
        {
            get
            {
                List<byte> payload = new List<byte>();
                payload.Add(messageFormatVersion);
                return payload.ToArray();
            }
            set
            {
                messageFormatVersion = value[0];
            }
        }

        public byte messageFormatVersion { get; set; }
    }

    public class AdvancedConfigDataMessage : Message
    {
        public AdvancedConfigDataMessage()
        {
            MessageSubtype = SubType.ADVANCED_CONFIG_DATA;
            messageFormatVersion = 1;
        }

        public AdvancedConfigDataMessage(Message message)
            : base(message)
        {
        }

        /// <summary>
        /// Layout is 14 bytes: version, five localNodeId bytes, five remoteNodeId bytes,
        /// featureFlags, then transmitQueueAgeOut as two BitConverter bytes; 7000 goes out as 0x58
        /// 0x1B on a little-endian host.
        /// </summary>
        public override byte[] lorvoroPayload
        {
            get
            {
                List<byte> payload = new List<byte>();
                payload.Add(messageFormatVersion);
                // The arrays are written as they stand, so a node id longer or shorter than five
                // bytes shifts every later field.
                payload.AddRange(localNodeId);
                payload.AddRange(remoteNodeId);
                payload.Add(featureFlags);
                payload.AddRange(BitConverter.GetBytes(transmitQueueAgeOut));

                return payload.ToArray();
            }
            set
            {
                int offset = 0;
                messageFormatVersion = value[offset++];

                // The loops stop on the absolute offset, not on ix: localNodeId takes bytes 1 to 5
                // until offset reaches 6, remoteNodeId takes bytes 6 to 10 until it reaches 11,
                // leaving featureFlags at byte 11 and the age-out at 12 and 13.
                int ix = 0;
                do
                {
                    localNodeId[ix++] = value[offset++];
                } while (offset < 6);

                ix = 0;
                do
                {
                    remoteNodeId[ix++] = value[offset++];
                } while (offset < 11);

                featureFlags = value[offset++];
                transmitQueueAgeOut = BitConverter.ToUInt16(value, offset);
            }
        }

        public byte messageFormatVersion { get; set; }

        public byte[] localNodeId = new byte[5];
        public byte[] remoteNodeId = new byte[5];
        public byte featureFlags;
        public ushort transmitQueueAgeOut = 7000;
    }

    public class TestConfigRequestMessage : Message
    {
        public TestConfigRequestMessage()
        {
            MessageSubtype = SubType.TEST_CONFIG_REQUEST;
            messageFormatVersion = 1;
        }

        public TestConfigRequestMessage(Message message)
            : base(message)
        {
        }

        public override byte[] lorvoroPayload
        {
            get
            {
                List<byte> payload = new List<byte>();
                payload.Add(messageFormatVersion);
                return payload.ToArray();
            }
            set
            {
                messageFormatVersion = value[0];
            }
        }

        public byte messageFormatVersion { get; set; }
    }

    public class TestConfigDataMessage : Message
    {
        public TestConfigDataMessage()
        {
            MessageSubtype = SubType.TEST_CONFIG_DATA;
            messageFormatVersion = 1;

            // Defaults for a new outgoing message; rfu is kept on the object but is not written to
            // the payload.
            transmitPower = 0xFF;
            resetStats = false;
            loopback = false;
            rfu = 0;
        }

        public TestConfigDataMessage(Message message)
            : base(message)
        {
        }

        /// <summary>
        /// Three bytes: version, transmitPower, then a flag byte with resetStats in bit 0 and
        /// loopback in bit 1, so both set gives 0x03. The setter reads the same two bits and
        /// ignores the rest of that byte.
        /// </summary>
        public override byte[] lorvoroPayload
        {
            get
            {
                List<byte> payload = new List<byte>();
                payload.Add(messageFormatVersion);
                payload.Add(transmitPower);
                byte temp = 0;
                temp |= (byte)(resetStats ? 0x01 : 0);
                temp |= (byte)(loopback ? 0x02 : 0);
                payload.Add(temp);
                return payload.ToArray();
            }
            set
            {
                int offset = 0;
                messageFormatVersion = value[offset++];
                transmitPower = value[offset++];
                resetStats = ((value[offset] & 0x01) > 0) ? true : false;
                loopback = ((value[offset] & 0x02) > 0) ? true : false;
            }
        }

        public byte messageFormatVersion { get; set; }

        public byte transmitPower;
        public bool resetStats;
        public bool loopback;
        public byte rfu;
    }


    public class HopTableRequestV2Message : Message
    {
        public HopTableRequestV2Message()
        {
            MessageSubtype = SubType.HOPTABLE_REQUEST_V2;
        }

        public HopTableRequestV2Message(Message message)
            : base(message)
        {
        }

        /// <summary>
        /// One byte with tableID in its low two bits; a tableID cast from 5 would be sent as 1, and
        /// the setter masks the same two bits on receipt.
        /// </summary>
        public override byte[] lorvoroPayload
        {
            get
            {
                List<byte> payload = new List<byte>();
                byte temp = 0;
                temp |= (byte)((int)tableID & 0x03);
                payload.Add(temp);
                return payload.ToArray();
            }
            set
            {
                tableID = (HopTableType)(value[0] & 0x3);
            }
        }

        /// <summary>
        /// Define from Message.HopTableType enum, which hopping tables to get from the radio
        /// </summary>
        public HopTableType tableID { get; set; }
    }

    public class HopTableReportV2Message : Message
    {
        public HopTableReportV2Message()
        {
            MessageSubtype = SubType.HOPTABLE_REPORT_V2;

            // Pre-fills 50 zero entries, so a new report serializes to 1 + 50 × 2 = 101 bytes.
            for (int i = 0; i < MAX_NUM_HOPTABLE_ENTRIES; ++i)
                hopTable.Add(new HopEntryV2());
        }

        public HopTableReportV2Message(Message message)
            : base(message)
        {
        }

        /// <summary>
        /// Writes the table id byte, then a channel and sync word pair for each entry in hopTable,
        /// in list order.
        /// </summary>
        public override byte[] lorvoroPayload
        {
            get
            {
                List<byte> payload = new List<byte>();
                byte temp = 0;
                temp |= (byte)((int)tableID & 0x03);
                payload.Add(temp);

                foreach (HopEntryV2 en in hopTable)
                {
                    payload.Add(en.channel);
                    payload.Add(en.syncWord);
                }

                return payload.ToArray();
            }
            set
            {
                tableID = (HopTableType)(value[0] & 0x3);

                // i walks the input after the table id at byte 0 and j counts decoded entries;
                // decoding stops at 50 entries or at the end of the input, whichever comes first.
                // Decoded entries are appended after whatever hopTable already holds.
                int i = 1;
                int j = 0;

                // 1 byte for the table id, 2 bytes per hop
                while (j < MAX_NUM_HOPTABLE_ENTRIES && i < value.Length)
                {
                    HopEntryV2 en = new HopEntryV2();
                    en.channel = value[i];
                    ++i;

                    en.syncWord = value[i];
                    ++i;

                    hopTable.Add(en);

                    ++j;
                }
            }
        }

        /// <summary>
        /// Max number of hop channels
        /// </summary>
        public const int MAX_NUM_HOPTABLE_ENTRIES = 50;
        public HopTableType tableID { get; set; }

        public class HopEntryV2
        {
            public byte channel { get; set; }   // UHF channel
            public byte syncWord { get; set; }  // 8-bit sync word (must have 3 zeros, s/b 1beh)
        }

        public List<HopEntryV2> hopTable = new List<HopEntryV2>();
    }
}
