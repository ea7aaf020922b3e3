/*
 * Holds an X2C monitor payload received from the KIV emulator. The payload setter stores the given
 * array in buffer, and the parameterless constructor tags the message with its sub-id.
 */
using System;

namespace Gdl90.KIVEmulator
{
    public class KIVEmulatorX2CMonitorMessage : Message
    {
        public Byte[] buffer;

        public const int MODE_5_MESSAGE_MAX_LENGTH = 37;

        public KIVEmulatorX2CMonitorMessage()
            : base()
        {
            // Set the message specific items
            MessageSubId = SubId.kivEmulatorX2CMonitor;
        }

        public KIVEmulatorX2CMonitorMessage(Message message)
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
