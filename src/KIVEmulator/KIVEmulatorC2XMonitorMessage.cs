/*
 * Holds a C2X monitor payload received from the KIV emulator. The payload setter stores the given
 * array in buffer, and the parameterless constructor tags the message with its sub-id.
 */
using System;

namespace Gdl90.KIVEmulator
{
    public class KIVEmulatorC2XMonitorMessage : Message
    {
        public Byte[] buffer;

        public const int MODE_5_MESSAGE_MAX_LENGTH = 37;

        public KIVEmulatorC2XMonitorMessage()
            : base()
        {
            // Set the message specific items
            MessageSubId = SubId.kivEmulatorC2XMonitor;
        }

        public KIVEmulatorC2XMonitorMessage(Message message)
            : base(message)
        {

        }

        override public Byte[] kivEmulatorPayload
        {
            set
            {
                // The array reference is kept without a copy, so later changes by the caller show
                // through buffer.
                buffer = value;
            }
        }
    }
}
