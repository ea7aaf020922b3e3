/*
 * Generic GDL 90 message between framing and the typed classes: an id byte, payload bytes and a
 * 16-bit CRC kept low byte first after them. The byte constructor splits a destuffed body, ToArray
 * rebuilds that layout, and Verify checks a raw body. The stored crc does not follow changes to
 * MessageId or Payload until UpdateCrc recomputes it.
 */
using System.Collections.Generic;
using Gdl90.Util;

namespace Gdl90
{
    public class Message
    {
        public enum Id : byte
        {
            Heartbeat = 0x00,
            UplinkRaw = 0x07,
            OwnshipReport = 0x0A,
            OwnshipGeoAltitude = 0x0B,
            TrafficReport = 0x14,
            UatRawBasic = 0x1E,
            UatRawLong = 0x1F,
            Identification = 0x25,
            Sensor = 0x28,
            Mode5_Transponder_Config = 0x2B,
            TransponderMessageRequest = 0x2C,
            Mode5_Transponder_Control = 0x2D,
            GPS_Data = 0x2E,
            Mode5_Transponder_Status = 0x2F,
            Es1090Basic = 0x30,
            Es1090Long = 0x31,
            ExtGps = 0x32,
            SelectedVerticalIntent = 0x33,
            TrackTurnHeadingSpeed = 0x34,
            Encrypted = 0x35,
            Mode5_Set_TOD = 0x36,
            Mode5_Initiate_BIT = 0x37,
            Mode5_KIV_Emulator_Passthru = 0x38,
            Mode5_Test = 0x39,
            Lorvoro = 0x3A,
            pelviVel = 0x3B,
        }

        /// <summary>
        /// Zero for messages built in code until UpdateCrc runs.
        /// </summary>
        private ushort crc;

        public Id MessageId { get; set; }
        public virtual byte[] Payload { get; set; }
        /// <summary>
        /// Counts the id and both CRC bytes: a 3-byte payload gives 6.
        /// </summary>
        public int Length { get { return ToArray().Length; } }

        public Message()
        { }

        /// <param name="data">Destuffed frame body: id, payload, CRC LSB, CRC MSB.</param>
        public Message(byte[] data)
        {
            MessageId = (Id)data[0];
            // Trailing bytes 0x7D, 0x64 give 0x647D; the shift binds tighter than the OR.
            crc = (ushort)(data[data.Length - 2] | data[data.Length - 1] << 8);
            // Payload is everything between the id and the CRC: a 9-byte heartbeat body yields 6
            // payload bytes.
            Payload = data.SubArray(1, data.Length - 3);
        }

        public byte[] ToArray()
        {
            var data = new List<byte> { (byte)MessageId };
            data.AddRange(Payload);
            data.Add((byte)(crc & 0xFF));
            data.Add((byte)(crc >> 8));
            return data.ToArray();
        }

        public void UpdateCrc()
        {
            byte[] data = ToArray();
            // ToArray ends with the old CRC bytes, so only the first Length minus 2 bytes are
            // summed.
            crc = Crc.Compute(data, data.Length - 2);
        }

        public static bool Verify(byte[] data)
        {
            if (data.Length < 3)
                return false;
            return Crc.Compute(data, data.Length - 2) == (data[data.Length - 2] | data[data.Length - 1] << 8);
        }
    }
}
