/*
 * Mode 5 passthrough message of the KIV emulator family; its bytes after the sub-id and version
 * are kept unchanged in the public buffer through the kivEmulatorPayload override.
 */
using System;

namespace Gdl90.KIVEmulator
{
    public class KIVEmulatorMode5PassthroughMessage : Message
    {
        public Byte[] buffer;

        public const int MODE_5_MESSAGE_MAX_LENGTH = 37;

        public KIVEmulatorMode5PassthroughMessage()
            : base()
        {
            // Set the message specific items
            MessageSubId = SubId.kivEmulatorMode5Passthrough;
        }

        /// <summary>
        /// The base constructors assign Payload, whose setter fills buffer through this override.
        /// </summary>
        public KIVEmulatorMode5PassthroughMessage(Message message)
            : base(message)
        {

        }

        override public Byte[] kivEmulatorPayload
        {
            get
            {
                return buffer;
            }
            set
            {
                buffer = value;
            }
        }
    }
}
