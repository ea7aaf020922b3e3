/*
 * Builds a configuration request that carries no payload bytes; the default constructor tags it
 * with the request-config subtype.
 */
using System;
using System.Collections.Generic;
using Gdl90;

namespace Gdl90.LorvoRo
{
    public class RequestConfigMessage : Message
    {
        public RequestConfigMessage()
            : base()
        {
            MessageSubtype = SubType.REQUEST_CONFIG;
        }

        public RequestConfigMessage(Message message)
            : base(message)
        {

        }

        public override byte[] lorvoroPayload
        {
            get
            {
                List<byte> payload = new List<byte>();
                return payload.ToArray();
            }
            set
            {
                // Assigning a payload throws, so this type cannot be filled from received bytes.
                throw new NotImplementedException();
            }
        }
    }
}
