/*
 * Builds a request asking the KIV emulator for another message. The payload is a single byte
 * holding the requested sub-id.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Gdl90.KIVEmulator
{
    public class KIVEmulatorRequestMessage : Gdl90.KIVEmulator.Message
    {
        // Mode-5 Specific message player
        public SubId requestedMsgSubID;

        public KIVEmulatorRequestMessage()
            : base()
        {
            // Set the message specific items
            MessageSubId = SubId.kivEmulatorRequest;
        }

        public KIVEmulatorRequestMessage(Message message)
            : base(message)
        {

        }

        override public Byte[] kivEmulatorPayload
        {
            get
            {
                List<byte> payload = new List<byte>();
                // The cast to Byte keeps the low eight bits of the enum value, so the payload is
                // always exactly one byte long.
                payload.Add((Byte)requestedMsgSubID);
                return payload.ToArray();
            }
        }
    }
}
