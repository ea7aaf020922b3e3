/*
 * Builds a Mode 5 set-time-of-day request. The constructor sets the message id and version 1. The
 * payload is five bytes: a GPS-time flag byte, then timeStamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Gdl90.Mode5
{
    public class SetTODMessage : Message
    {
        // Mode-5 Specific message player
        public uint timeStamp;
        public bool useGPSTime;

        public SetTODMessage()
            : base()
        {
            // Set the message specific items
            base.MessageId = Id.Mode5_Set_TOD;
            base.Version = 1;
        }

        public SetTODMessage(Message message)
            : base(message)
        {

        }

        override public Byte[] mode5Payload
        {
            get
            {
                List<byte> payload = new List<byte>();
                payload.Add((Byte)(useGPSTime?1:0));
                // timeStamp goes out most significant byte first, so 0x12345678 is sent as 12 34
                // 56 78.
                payload.Add((Byte)(timeStamp>>24 & 0xFF));
                payload.Add((Byte)(timeStamp >> 16 & 0xFF));
                payload.Add((Byte)(timeStamp >> 8 & 0xFF));
                payload.Add((Byte)(timeStamp & 0xFF));
                return payload.ToArray();
            }
        }
    }
}
