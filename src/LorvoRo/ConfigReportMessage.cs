/*
 * Encodes and decodes a 16-byte device configuration report and compares two configurations field
 * by field. The lorvoroPayload getter writes station type, pulse polarity, three 32-bit baud rates
 * in host byte order, a flags byte and an MTU byte. The setter reads them back from fixed offsets.
 */
using System;
using System.Collections.Generic;
using Gdl90;

namespace Gdl90.LorvoRo
{
    public class ConfigReportMessage : Message
    {
        /// <summary>
        /// Thirteen rates in ascending order from 1200 to 2000000. The payload code here neither
        /// checks nor maps the baud fields against this table.
        /// </summary>
        public static uint[] baudRates = { 1200, 2400, 9600, 14400, 19200, 38400, 57600, 115200, 230400, 460800, 921600, 1000000, 2000000 };
        public enum StationType : byte
        {
            Ground = 0,
            Airborne = 1,
            Infrastructure = 2
        }
        public enum UTCPulseType : byte
        {
            Positive = 0,
            Negative = 1,
        }
        public class DeviceConfig
        {
            public StationType stationType { get; set; }
            public UTCPulseType utcPulsePolarity { get; set; }
            public uint UserPortBaudRate { get; set; }
            public uint GPSPortBaudRate { get; set; }
            public uint ControlPortBaudRate { get; set; }
            public bool framerIdleEnabled { get; set; }
            public bool framerStaleEnabled { get; set; }
            public byte framerMTU { get; set; }

            public override bool Equals(System.Object obj)
            {
                // Compares exact runtime types, so an instance of a derived type never equals a
                // plain DeviceConfig, in either direction.
                if (obj == null || !this.GetType().Equals(obj.GetType()))
                {
                    return false;
                }
                else
                {
                    DeviceConfig dc = (DeviceConfig)obj;
                    // Starts true and is cleared by any mismatch, so the result is true only when
                    // all eight properties match.
                    bool equals = true;
                    if (dc.stationType != stationType)
                        equals = false;
                    if (dc.utcPulsePolarity != utcPulsePolarity)
                        equals = false;
                    if (dc.UserPortBaudRate != UserPortBaudRate)
                        equals = false;
                    if (dc.GPSPortBaudRate != GPSPortBaudRate)
                        equals = false;
                    if (dc.ControlPortBaudRate != ControlPortBaudRate)
                        equals = false;
                    if (dc.framerIdleEnabled != framerIdleEnabled)
                        equals = false;
                    if (dc.framerStaleEnabled != framerStaleEnabled)
                        equals = false;
                    if (dc.framerMTU != framerMTU)
                        equals = false;

                    return equals;
                }
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        public DeviceConfig deviceConfig = new DeviceConfig();

        public ConfigReportMessage()
            : base()
        {
            MessageSubtype = SubType.CONFIG_REPORT;
        }

        public ConfigReportMessage(Message message)
            : base(message)
        {

        }

        public override byte[] lorvoroPayload
        {
            get
            {
                // Layout: byte 0 station type, 1 pulse polarity, 2-5 user port baud, 6-9 GPS port
                // baud, 10-13 control port baud, 14 flags, 15 MTU.
                List<byte> payload = new List<byte>() { (byte)deviceConfig.stationType, (byte)deviceConfig.utcPulsePolarity };
                payload.AddRange(BitConverter.GetBytes(deviceConfig.UserPortBaudRate));
                payload.AddRange(BitConverter.GetBytes(deviceConfig.GPSPortBaudRate));
                payload.AddRange(BitConverter.GetBytes(deviceConfig.ControlPortBaudRate));
                // Flag byte: bit 0 is the idle framer and bit 1 the stale framer, so both enabled
                // gives 0x03.
                byte flags = 0x00;
                flags |= (byte)((deviceConfig.framerIdleEnabled) ? 0x01 : 0x00);
                flags |= (byte)((deviceConfig.framerStaleEnabled) ? 0x02 : 0x00);
                payload.Add(flags);
                payload.Add(deviceConfig.framerMTU);
                return payload.ToArray();
            }
            set
            {
                // There is no length check: fewer than 16 bytes throws partway, after earlier
                // properties are already overwritten. The enum casts accept any byte, so an
                // unknown station type such as 7 is kept as its number.
                deviceConfig.stationType = (StationType)value[0];
                deviceConfig.utcPulsePolarity = (UTCPulseType)value[1];
                deviceConfig.UserPortBaudRate = BitConverter.ToUInt32(value, 2);
                deviceConfig.GPSPortBaudRate = BitConverter.ToUInt32(value, 6);
                deviceConfig.ControlPortBaudRate = BitConverter.ToUInt32(value, 10);
                // Other bits of byte 14 are ignored.
                deviceConfig.framerIdleEnabled = (value[14] & 0x01) > 0;
                deviceConfig.framerStaleEnabled = (value[14] & 0x02) > 0;
                deviceConfig.framerMTU = value[15];
            }
        }
    }
}
