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
                    data.kivEmulatorUnavailable = ((value[index] & 1) > 0);
                    data.kivEmulatorDisable = ((value[index] & 2) > 0);
                    ++index;
                }
            }
        }
    }
}
