/*
 * Decodes a configuration reply. Assigning the payload unpacks its first byte into boolean flags
 * on data. The parameterless constructor tags the message with the get-config sub-id.
 */
using System;
using System.Xml.Serialization;

namespace Gdl90.KIVEmulator
{
    public class KIVEmulatorGetConfigMessage : Gdl90.KIVEmulator.Message
    {
        // specific class definition
        public KIVEmulatorConfigData data = new KIVEmulatorConfigData();

        public KIVEmulatorGetConfigMessage()
            : base()
        {
            // Set the message specific items
            MessageSubId = SubId.kivEmulatorGetConfig;
        }

        public KIVEmulatorGetConfigMessage(Message message)
            : base(message)
        {

        }

        override public Byte[] kivEmulatorPayload
        {
            set
            {
                int index = 0;
                {
                    // Only bits 0, 1, 5, 6 and 7 are read, and bits 2–4 and any later bytes are
                    // ignored. For example, 0x41 sets the unavailable flag and the C2X monitor
                    // flag. An empty array throws IndexOutOfRangeException.
                    data.kivEmulatorUnavailable = ((value[index] & 1) > 0);
                    data.kivEmulatorDisable = ((value[index] & 2) > 0);
                    data.kivEmulatorSimulatePPS = ((value[index] & 32) > 0);
                    data.kivEmulatorC2XMessageMonitorEnable = ((value[index] & 64) > 0);
                    data.kivEmulatorX2CMessageMonitorEnable = ((value[index] & 128) > 0);
                    ++index;
                }
            }
        }
    }
}
