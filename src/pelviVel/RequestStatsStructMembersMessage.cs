/*
 * Builds a one-byte request carrying structIdx. The reply is parsed by
 * GetStatsStructMembersMessage, which echoes the index in its first byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gdl90.pelviVel
{
    public class RequestStatsStructMembersMessage : Message
    {
        internal override byte MessageVersion { get { return 1; } }

        private byte structIdx;

        /// <summary>
        /// The index is fixed at construction. The Message-based constructor leaves it at 0.
        /// </summary>
        public RequestStatsStructMembersMessage(byte structIdx)
        {
            MessageSubtype = Subtype.StatsRequestStructMembers;
            Version = MessageVersion;
            this.structIdx = structIdx;
        }

        public RequestStatsStructMembersMessage(Message message)
            : base(message) { }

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
