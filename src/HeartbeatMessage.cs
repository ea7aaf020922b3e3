/*
 * Decodes a heartbeat payload into status flags and a timestamp: each bit of byte 0 and the low
 * five bits of byte 1 map to one boolean, and the remaining bits form the timestamp.
 */
namespace Gdl90
{
    using System;

    public class HeartbeatMessage : Message
    {
        public bool UatInitalized { get; set; }

        public bool GnssDataFrequencyError { get; set; }

        public bool AddressType { get; set; }

        public bool Ident { get; set; }

        public bool GpsBattLow { get; set; }

        public bool AtcServicesTalkback { get; set; }

        public bool MaintenanceRequired { get; set; }

        public bool GpsPositionValid { get; set; }

        public bool UtcOk { get; set; }

        public bool GnssUnavailable { get; set; }

        public bool GnssInvalid3dFix { get; set; }

        public bool MsgTransmitError { get; set; }

        public bool TransmitPeriodError { get; set; }

        /// <summary>
        /// Holds up to 17 bits: bytes 2 and 3 make the low 16, and bit 7 of byte 1 is the top bit.
        /// </summary>
        public UInt32 Timestamp { get; set; }

        public HeartbeatMessage(Message message) : base(message.ToArray())
        { }

        public override byte[] Payload
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                // Needs at least four payload bytes; byte 0 is read from bit 0 upward.
                UatInitalized = Convert.ToBoolean(value[0] & 0x01);
                GnssDataFrequencyError = Convert.ToBoolean(value[0] & 0x02);
                AtcServicesTalkback = Convert.ToBoolean(value[0] & 0x04);
                GpsBattLow = Convert.ToBoolean(value[0] & 0x08);
                AddressType = Convert.ToBoolean(value[0] & 0x10);
                Ident = Convert.ToBoolean(value[0] & 0x20);
                MaintenanceRequired = Convert.ToBoolean(value[0] & 0x40);
                GpsPositionValid = Convert.ToBoolean(value[0] & 0x80);
                UtcOk = Convert.ToBoolean(value[1] & 0x01);
                GnssUnavailable = Convert.ToBoolean(value[1] & 0x02);
                GnssInvalid3dFix = Convert.ToBoolean(value[1] & 0x04);
                MsgTransmitError = Convert.ToBoolean(value[1] & 0x08);
                TransmitPeriodError = Convert.ToBoolean(value[1] & 0x10);
                // Combines bytes 2 and 3 in the machine's byte order, so on a little-endian host
                // byte 2 is the low byte.
                Timestamp = BitConverter.ToUInt16(value, 2);
                // Bit 7 of byte 1 moves to bit 16; on a little-endian host, byte 1 = 0x80 with
                // bytes 0x34 and 0x12 gives 0x1234 | 0x10000 = 0x11234.
                Timestamp |= ((UInt32)value[1] & 0x80) << 9;
            }
        }
    }
}
