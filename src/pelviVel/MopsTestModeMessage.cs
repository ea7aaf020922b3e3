/*
 * Builds the payload of a MOPS test mode message from its properties; the message is only encoded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gdl90.pelviVel
{
    public class MopsTestModeMessage : Message
    {
        internal override byte MessageVersion { get { return 1; } }

        public byte TestModeId { get; set; }
        public byte Duration { get; set; }
        public UInt32 TestOption { get; set; }
        public virtual byte[] TestPayload { get; set; }

        public MopsTestModeMessage() {
            MessageSubtype = Subtype.MopsTestMode;
            Version = MessageVersion;
        }

        public MopsTestModeMessage(Message message)
            : base(message) { }

        public override byte[] pelviVelPayload {
            get {
                // Layout is test mode id, duration, then TestOption as four bytes in host byte
                // order, so six bytes when TestPayload is null; otherwise TestPayload is appended
                // after them.
                List<byte> bytes = new List<byte>();
                bytes.Add(TestModeId);
                bytes.Add(Duration);
                bytes.AddRange(BitConverter.GetBytes(TestOption));
                if (TestPayload != null)
                    bytes.AddRange(TestPayload);
                return bytes.ToArray();
            }
        }
    }
}
