/*
 * Builds a Mode 5 initiate-BIT request. The constructor sets the message id and version 1, and the
 * request is sent with an empty payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Gdl90.Mode5
{
    public class StartIBITMessage : Message
    {
        // Mode-5 Specific message player
        public uint timeStamp;
        public bool useGPSTime;

        public StartIBITMessage()
            : base()
        {
            // Set the message specific items
            base.MessageId = Id.Mode5_Initiate_BIT;
            base.Version = 1;
        }

        public StartIBITMessage(Message message)
            : base(message)
        {

        }

        override public Byte[] mode5Payload
        {
            get
            {
                // The payload is always zero bytes long, so the message id alone carries the
                // request.
                List<byte> payload = new List<byte>();
                return payload.ToArray();
            }
        }
    }
}
