/*
 * Builds a request whose payload is the single byte structIdx. The reply is parsed by
 * GetStatsStructMemberValueMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gdl90.pelviVel
{
    public class RequestStatsStructMemberValueMessage : Message
    {
        internal override byte MessageVersion { get { return 1; } }

        private byte structIdx;

        /// <summary>
        /// The index is fixed at construction. The Message-based constructor leaves it at 0.
        /// </summary>
        public RequestStatsStructMemberValueMessage(byte structIdx)
        {
            MessageSubtype = Subtype.StatusRequestStructMemberValue;
            Version = MessageVersion;
            this.structIdx = structIdx;
        }

        public RequestStatsStructMemberValueMessage(Message message)
            : base(message) { }

        /// <summary>
        /// The payload is exactly one byte and carries no version-dependent fields.
        /// </summary>
        public override byte[] pelviVelPayload
        {
            get
            {
                List<byte> bytes = new List<byte>();
                bytes.Add(this.structIdx);
                return bytes.ToArray();
            }
        }
    }
}
