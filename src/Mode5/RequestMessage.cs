using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Gdl90.Mode5
{
    // Sake of polite convention, all classes under mode5 must have MessageId and
    // Version set in the constructor.
    // See Mode5ConfigMessage as an example.

    public class RequestMessage : Message
    {
        // Mode-5 Specific message player
        public Gdl90.Message.Id requestedMsgID;

        public RequestMessage()
            : base()
        {
            // Set the message specific items
            base.MessageId = Id.TransponderMessageRequest;
            base.Version = 2;
        }

        public RequestMessage(Message message)
            : base(message)
        {

        }

        override public Byte[] mode5Payload
        {
            get
            {
                List<byte> payload = new List<byte>();
                payload.Add((Byte)requestedMsgID);
                return payload.ToArray();
            }
        }
    }
}
