/*
 * Decodes ownship and traffic position reports and the ownship geometric-altitude report from
 * payload bytes. Multi-byte fields are read with BitConverter and passed through Endian() before
 * masking. TrafficReportMessage reuses the ownship decoding and then reads two more flags from
 * byte 26.
 */
namespace Gdl90
{
    using System;
    using System.Linq;
    using System.Text;

    public class OwnshipReportMessage : Message
    {
        public byte AddressType { get; set; }

        public byte TrafficAlert { get; set; }

        public const Int16 AltitudeInvalid = 0x0FFF;

        public const Int16 HorizontalVelocityInvalid = 0x0FFF;

        public const Int16 VerticalVelocityInvalid = 0x0800;

        public UInt32 Address { get; set; }

        public Int32 Latitude { get; set; }

        public Int32 Longitude { get; set; }

        public UInt16 Altitude { get; set; }

        public byte Misc { get; set; }

        public byte NACp { get; set; }

        public byte NIC { get; set; }

        public byte Heading { get; set; }

        public Int16 VerticalVelocity { get; set; }

        public UInt16 HorizontalVelocity { get; set; }

        public byte EmitterCategory { get; set; }

        public String Callsign { get; set; }

        public byte EmergencyCode { get; set; }

        /// <summary>
        /// Bit 3 of Misc is inverted: clear means on ground, so setting true clears it and setting
        /// false sets it, leaving the other three bits unchanged.
        /// </summary>
        public bool OnGround { get { return !Convert.ToBoolean(Misc & 0x08); } set { Misc = value? (byte)(Misc & ~(1 << 3)) : (byte)(Misc | (1 << 3)); } }

        public OwnshipReportMessage(Message message) : base(message.ToArray())
        { }

        public override byte[] Payload
        {
            get { throw new NotImplementedException(); }
            set
            {
                AddressType = (byte)(value[0] & 0b00001111);
                TrafficAlert = (byte)(value[0] >> 4);
                // Four bytes are read from offset 1 and shifted right by 8, so the 24-bit address
                // comes from the upper three bytes of the Endian() result.
                Address = (BitConverter.ToUInt32(value, 1).Endian() >> 8) & 0x00FFFFFF;
                // Shifting the signed 32-bit value right keeps its sign, giving a 24-bit
                // two's-complement latitude; upper bytes FF FF FF, for example, give -1.
                Latitude = (Int32)(BitConverter.ToInt32(value, 4).Endian() & 0xFFFFFF00) >> 8;
                Longitude = (Int32)(BitConverter.ToInt32(value, 7).Endian() & 0xFFFFFF00) >> 8;
                // The 16 bits at offset 10 carry a 12-bit altitude above a 4-bit Misc field:
                // 0x1234 yields Altitude 0x123 and Misc 0x4.
                UInt16 feetMisc = BitConverter.ToUInt16(value, 10).Endian();
                Altitude = (UInt16)(feetMisc >> 4);
                Misc = (byte)(feetMisc & 0x000F);
                NACp = (byte)(value[12] & 0x0F);
                NIC = (byte)(value[12] >> 4);
                UInt32 miscData = BitConverter.ToUInt32(value, 13).Endian();
                Heading = (byte)(miscData & 0xFF);
                // The 12-bit vertical velocity is moved into the top of a 16-bit value so that the
                // next arithmetic shift sign-extends it: raw 0xFFF becomes 0xFFF0, then -1.
                VerticalVelocity = (Int16)((miscData >> 4) & 0x0FFF0);
                VerticalVelocity >>= 4;
                HorizontalVelocity = (UInt16)((miscData >> (4+16)) & 0x0FFF);
                EmitterCategory = value[17];
                // The eight callsign bytes are cut at the first NUL character.
                Callsign = Encoding.ASCII.GetString(value, 18, 8).Split(new char[1])[0];
                EmergencyCode = (byte)(value[26] >> 4);
            }
        }
    }

    public class OwnshipGeoAltitudeMessage : Message
    {
        public Int16 Altitude { get; set; }

        public UInt16 VerticalFom { get; set; }

        public bool VerticalWarning { get; set; }

        public OwnshipGeoAltitudeMessage(Message message) : base(message.ToArray())
        { }

        public override byte[] Payload
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                Altitude = BitConverter.ToInt16(value, 0).Endian();
                var fomData = BitConverter.ToUInt16(value, 2).Endian();
                VerticalFom = (UInt16)(fomData & 0x7FFF);
                VerticalWarning = Convert.ToBoolean(fomData & 0x8000);
            }
        }
    }

    public class TrafficReportMessage : OwnshipReportMessage
    {
        public bool UatTraffic { get; set; }

        public bool Es1090Traffic { get; set; }

        public TrafficReportMessage(Message message) : base(message)
        { }

        public override byte[] Payload
        {
            get { throw new NotImplementedException(); }
            set
            {
                base.Payload = value;
                // Byte 26 also holds the emergency code in its high nibble; bits 3 and 2 carry
                // these traffic-source flags.
                UatTraffic = Convert.ToBoolean(value[26] & 0x08);
                Es1090Traffic = Convert.ToBoolean(value[26] & 0x04);
            }
        }
    }
}
