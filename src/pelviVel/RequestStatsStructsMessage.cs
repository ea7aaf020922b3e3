/*
 * Builds a request with an empty payload. The reply is parsed by GetStatsStructsMessage into a
 * list of struct names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gdl90.pelviVel
{
    public class RequestStatsStructsMessage : Message
    {
        internal override byte MessageVersion { get { return 1; } }

        public RequestStatsStructsMessage()
        {
            MessageSubtype = Subtype.StatsRequestStructs;
            Version = MessageVersion;
        }

        public RequestStatsStructsMessage(Message message)
            : base(message) { }

        /// <summary>
        /// A new, empty byte array is returned on each read. The subtype alone carries the request.
        /// </summary>
        public override byte[] pelviVelPayload
        {
            get
            {
                List<byte> bytes = new List<byte>();
                return bytes.ToArray();
            }
        }
    }
}
