/*
 * Reads and writes the Identification message payload, which is a protocol version byte followed
 * by device identifiers. The setter fills ProtocolVersion and DeviceIds from raw bytes, reading
 * firmware ids, image CRCs and part numbers only when both the version and the remaining length
 * allow. The getter writes the version followed by each DeviceId's ToArray bytes.
 */
using Gdl90.Util;
using System;
using System.Collections.Generic;
using System.Text;

namespace Gdl90
{
    /// <summary>
    /// The Identification message reports the GDL 90 protocol version and the device identifiers
    /// of the GDL 90 compatible aviation data subsystems (ADS)
    /// </summary>
    public class IdentifiationMessage : Message
    {
        public byte ProtocolVersion { get; set; }
        public List<DeviceId> DeviceIds { get; set; }

        public IdentifiationMessage(Message message)
            : base(message.ToArray())
        {
        }

        public override byte[] Payload
        {
            get
            {
                List<byte> ret = new List<byte>();

                ret.Add(ProtocolVersion);
                foreach (DeviceId deviceId in DeviceIds)
                {
                    ret.AddRange(deviceId.ToArray());
                }

                return ret.ToArray();
            }
            set
            {
                int i = 0;
                // The list is reused or created so that a new payload never keeps devices parsed
                // from an earlier one.
                if (DeviceIds == null)
                {
                    DeviceIds = new List<DeviceId>();
                }
                else
                {
                    DeviceIds.Clear();
                }

                // On null or empty input, ProtocolVersion stays unchanged and DeviceIds is left
                // empty.
                if (value == null || value.Length < 1)
                {
                    return;
                }

                ProtocolVersion = value[i++];
                // Exactly two devices are read, which needs the version byte plus two identifiers.
                // A shorter payload keeps only the version.
                if (ProtocolVersion >= 1 && value.Length >= 1 + 2 * DeviceId.Length)
                {
                    DeviceId d1 = new DeviceId(value.SubArray(1, DeviceId.Length));
                    i += DeviceId.Length;
                    DeviceId d2 = new DeviceId(value.SubArray(1 + DeviceId.Length, DeviceId.Length));
                    i += DeviceId.Length;
                    DeviceIds.Add(d1);
                    DeviceIds.Add(d2);

                    // Version 2 adds one firmware byte and a four-byte CRC per device, 10 bytes in
                    // all, starting right after the identifiers. BitConverter reads the CRC in the
                    // machine's byte order.
                    if (ProtocolVersion >= 2 && value.Length >= i + 10)
                    {
                        DeviceIds[0].FwId = value[i++];
                        DeviceIds[0].imageCRC = BitConverter.ToUInt32(value, i);
                        i += 4;
                        DeviceIds[1].FwId = value[i++];
                        DeviceIds[1].imageCRC = BitConverter.ToUInt32(value, i);
                        i += 4;

                        // Version 3 adds a 15-byte ASCII part number per device, 30 bytes in all.
                        // i is not advanced after the second part number because nothing is read
                        // after it.
                        if (ProtocolVersion >= 3 && value.Length >= i + 30)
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
