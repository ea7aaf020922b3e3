/*
 * Decodes an identification payload whose layout grows with its first byte, the protocol version,
 * into a list of DeviceId records. Version 1 or higher adds two 12-byte records, version 2 adds a
 * firmware ID byte and a 32-bit image CRC for each, and version 3 adds a 15-byte ASCII part number
 * for each. Encoding writes only the version byte and each record's 12 bytes.
 */
namespace Gdl90
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    public class IdentificationMessage : Message
    {
        public Byte ProtocolVersion { get; set; }

        public List<DeviceId> DeviceIds { get; set; }

        public byte primaryFwId { get; set; }

        public uint primaryFwCRC { get; set; }

        public byte secondaryFwId { get; set; } 

        public uint secondaryFwCRC { get; set; }

        public byte[] primaryFwPartNumber = new byte[15];

        public byte[] secondaryFwPartNumber = new byte[15];

        public IdentificationMessage(Message message) : base(message.ToArray())
        { }

        public IdentificationMessage(byte[] data) : base(data) 
        { }

        public IdentificationMessage() 
        {}

        /// <summary>
        /// Splits a raw frame: byte 0 is the message ID, and the rest, less two trailing CRC bytes
        /// when hasCrc is true, is assigned to Payload, which decodes it.
        /// </summary>
        public IdentificationMessage(byte[] data, bool hasCrc)
        {
            if (!hasCrc)
            {
                MessageId = (Id)data[0];
                Payload = data.SubArray(1,(data.Length - 1));
            }
            else
            {
                MessageId = (Id)data[0];
                Payload = data.SubArray(1, data.Length - 3);    // Leaves out the CRC
            }
        }

        public override byte[] Payload
        {
            get
            {
                var list = new List<byte>();
                list.Add(ProtocolVersion);
                foreach (var d in DeviceIds)
                {
                    list.AddRange(d.ToArray());
                }
                return list.ToArray();
                
            }
            set
            {
                // The running offset i starts at 0 and is 25 after the version byte and two
                // records, then 35 after the version-2 fields. Version-3 part numbers therefore
                // occupy bytes 35–49 and 50–64.
                var i = 0;
                // Reusing and clearing the list means each assignment replaces the earlier
                // records; version 0 leaves the list empty.
                if (DeviceIds == null)
                {
                    DeviceIds = new List<DeviceId>();
                }
                else
                {
                    DeviceIds.Clear();
                }
                ProtocolVersion = value[i++];
                if (ProtocolVersion >= 1)
                {
                    var primaryId = new DeviceId(value.SubArray(1, DeviceId.Length));
                    i += DeviceId.Length;
                    var secondaryId = new DeviceId(value.SubArray(1 + DeviceId.Length, DeviceId.Length));
                    i += DeviceId.Length;
                    DeviceIds.Add(primaryId);
                    DeviceIds.Add(secondaryId);
                    if(ProtocolVersion >= 2)
                    {
                        DeviceIds[0].FwId = value[i++];
                        DeviceIds[0].imageCRC = BitConverter.ToUInt32(value,i);
                        i += 4;
                        DeviceIds[1].FwId = value[i++];
                        DeviceIds[1].imageCRC = BitConverter.ToUInt32(value, i);
                        i += 4;
                        if (ProtocolVersion >= 3)
                        {
                            DeviceIds[0].partNumber = Encoding.ASCII.GetString(value, i, 15);
                            i += 15;
                            DeviceIds[1].partNumber = Encoding.ASCII.GetString(value, i, 15);
                        }
                    }
                }
            }
        }
    }
}
