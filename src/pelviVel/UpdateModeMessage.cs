/*
 * Carries a baud rate and a depth byte for the update mode subtype, and converts both to and from
 * a 5-byte payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gdl90.pelviVel
{
    public class UpdateModeMessage : Message
    {
        internal override byte MessageVersion { get { return 2; } }

        /// <summary>
        /// Keeps its all-ones initial value unless a caller or the payload setter replaces it.
        /// </summary>
        public UInt32 baudRate = 0xffffffff;
        public byte updateDeviceDepth;

        public UpdateModeMessage() {
            MessageSubtype = Subtype.UpdateMode;
            Version = MessageVersion;
        }

        public UpdateModeMessage(Message message)
            : base(message) { }

        public override byte[] pelviVelPayload
        {
            get {
                List<byte> bytes = new List<byte>();
                // Bytes 0–3 hold the baud rate after Endian(). The setter undoes this with
                // ToUInt32 at offset 0 followed by Endian().
                bytes.AddRange(BitConverter.GetBytes(baudRate.Endian()));
                bytes.Add(updateDeviceDepth);
                return bytes.ToArray();
            }
            set {
                // Nothing checks the length first: a payload under 5 bytes makes the read or index
                // throw.
                baudRate = BitConverter.ToUInt32(value, 0).Endian();
                updateDeviceDepth = value[4];
            }
        }
    }
}
