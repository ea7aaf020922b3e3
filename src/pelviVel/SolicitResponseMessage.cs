/*
 * Encodes a two-byte payload naming another message by its GDL90 id and its subtype.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gdl90.pelviVel
{
    public class SolicitResponseMessage : Message
    {
        public Gdl90.Message.Id RequestId;
        public Message.Subtype RequestSubtype;

        internal override byte MessageVersion { get { return 1; } }

        public SolicitResponseMessage() {
            MessageSubtype = Subtype.SolicitResponse;
            Version = MessageVersion;
        }

        public SolicitResponseMessage(Message message)
            : base(message) {}

        public override byte[] pelviVelPayload {
            get {
                // Each enum value is written as one byte, id first and subtype second.
                return new List<byte> { (byte)RequestId,
                                        (byte)RequestSubtype }.ToArray();
            }
        }
    }
}
