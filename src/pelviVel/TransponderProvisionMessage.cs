/*
 * Encodes and decodes transponder provisioning settings as a fixed 20-byte payload. The getter and
 * setter walk the same field order, so a payload built by the getter reads back to equal property
 * values through the setter. The settings cover a hardware id, two serial ports with rate, data,
 * physical and protocol fields, and two barometric trim values. Multi-byte fields use BitConverter
 * and therefore host byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gdl90.pelviVel
{
    public class TransponderProvisionMessage : Message
    {
        internal override byte MessageVersion { get { return 1; } }

        public ushort hwId { get; set; }

        public byte comOneRate { get; set; }

        public byte comOneData { get; set; }

        public byte comOnePhysical { get; set; }

        public ushort comOneInProtocol { get; set; }

        public ushort comOneOutProtocol { get; set; }

        public byte comTwoRate { get; set; }

        public byte comTwoData { get; set; }

        public byte comTwoPhysical { get; set; }

        public ushort comTwoInProtocol { get; set; }

        public ushort comTwoOutProtocol { get; set; }

        public short baroTrimLow { get; set; }

        public short baroTrimHigh { get; set; }

        public TransponderProvisionMessage() {
            this.MessageSubtype = Subtype.TransponderProvision;
            this.Version = this.MessageVersion;
        }

        public TransponderProvisionMessage(Message message)
            : base(message) {}

        public override byte[] pelviVelPayload
        {
            get {
                // Offsets: hwId at 0, port one bytes at 2 to 4, its protocols at 5 and 7, port two
                // bytes at 9 to 11, its protocols at 12 and 14, and trims at 16 and 18.
                List<byte> bytes = new List<byte>();
                bytes.AddRange(BitConverter.GetBytes(this.hwId));
                bytes.Add(this.comOneRate);
                bytes.Add(this.comOneData);
                bytes.Add(this.comOnePhysical);
                bytes.AddRange(BitConverter.GetBytes(this.comOneInProtocol));
                bytes.AddRange(BitConverter.GetBytes(this.comOneOutProtocol));
                bytes.Add(this.comTwoRate);
                bytes.Add(this.comTwoData);
                bytes.Add(this.comTwoPhysical);
                bytes.AddRange(BitConverter.GetBytes(this.comTwoInProtocol));
                bytes.AddRange(BitConverter.GetBytes(this.comTwoOutProtocol));
                // The trims are signed 16-bit values, unlike the unsigned protocol fields.
                bytes.AddRange(BitConverter.GetBytes(this.baroTrimLow));
                bytes.AddRange(BitConverter.GetBytes(this.baroTrimHigh));
                return bytes.ToArray();
            }
            set {
                // index advances by the width of each field read, 2 for the 16-bit values and 1
                // for single bytes.
                int index = 0;
                // The value must hold at least 20 bytes, or a read past the end throws.
                this.hwId = BitConverter.ToUInt16(value, index);
                index += 2;
                this.comOneRate = value[index++];
                this.comOneData = value[index++];
                this.comOnePhysical = value[index++];
                this.comOneInProtocol = BitConverter.ToUInt16(value, index);
                index += 2;
                this.comOneOutProtocol = BitConverter.ToUInt16(value, index);
                index += 2;
                this.comTwoRate = value[index++];
                this.comTwoData = value[index++];
                this.comTwoPhysical = value[index++];
                this.comTwoInProtocol = BitConverter.ToUInt16(value, index);
                index += 2;
                this.comTwoOutProtocol = BitConverter.ToUInt16(value, index);
                index += 2;
                // At this point index is 16, and baroTrimHigh follows at 18.
                this.baroTrimLow = BitConverter.ToInt16(value, index);
                index += 2;
                this.baroTrimHigh = BitConverter.ToInt16(value, index);
                index += 2;
            }
        }
    }
}
