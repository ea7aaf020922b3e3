using System;
using System.Collections.Generic;
using System.Text;

namespace Gdl90.pelviVel
{
    /// <summary>
    /// Defines the pelviVel Configuration Message.
    /// </summary>
    public class ConfigMessage : Message
    {
        internal override byte MessageVersion
        {
            get
            {
                return 1;
            }
        }

        public UInt32 IcaoAddress { get; set; }     
        public byte EmitterCategory { get; set; }   
        public string Callsign { get; set; }
        public byte StallSpeed { get; set; }    
        public byte AircraftLengthWidth { get; set; }   
        public byte GpsAntennaOffset { get; set; }  

        public ConfigMessage()
        {
            MessageSubtype = pelviVel.Message.Subtype.Config;
            Version = MessageVersion;
            Callsign = "";          // To avoid a potential exception springing from an null array when later trying to pad it.
        }

        public ConfigMessage(Message message) : base(message)
        {
        }

        public override byte[] pelviVelPayload
        {
            get
            {
                var payload = new List<byte>();
                payload.AddRange(BitConverter.GetBytes(IcaoAddress.Endian()).SubArray(1,3));    // Extract 3 LSBs
                payload.Add(EmitterCategory);
                Callsign = Callsign.PadRight(8, ' ');       // Restrict the callsign to the first 8 chars, pad it out as required.
                payload.AddRange(Encoding.ASCII.GetBytes(Callsign).SubArray(0, 8));
                payload.Add(StallSpeed);
                payload.Add(AircraftLengthWidth);
                payload.Add(GpsAntennaOffset);
                return payload.ToArray();
            }

            set
            {
                IcaoAddress = BitConverter.ToUInt32(value, 0).Endian() >> 0x08 & 0xFFFFFF;     // Shift by one byte to drop LSB, byte 1 is MSB, shift and truncate to flush old MSB
                EmitterCategory = value[3];
                Callsign = Encoding.ASCII.GetString(value, 4, 8);
                StallSpeed = value[12];
                AircraftLengthWidth = value[13];
                GpsAntennaOffset = value[14];
            }
        }
    }
}
