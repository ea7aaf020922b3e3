/*
 * Packs a KIVEmulatorConfigData into a one-byte set-config payload, with each flag set as one bit.
 * The data field must be assigned before the payload is read, or the getter throws
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Gdl90.KIVEmulator
{
    public class KIVEmulatorSetConfigMessage : Gdl90.KIVEmulator.Message
    {
        // specific class definition
        public KIVEmulatorConfigData data;

        public KIVEmulatorSetConfigMessage()
            : base()
        {
            // Set the message specific items
            MessageSubId = SubId.kivEmulatorSetConfig;
        }

        public KIVEmulatorSetConfigMessage(Message message)
            : base(message)
        {

        }

        override public Byte[] kivEmulatorPayload
        {
            get
            {
                Byte data1;

                List<byte> payload = new List<byte>();

                // Bits 2 to 4 are never set, so they stay zero. For example, unavailable plus
                // simulated PPS gives 1 | 32 = 0x21, and all five flags give 0xE3.
                data1 = 0;
                data1 |= (Byte)(data.kivEmulatorUnavailable ? 1 : 0);
                data1 |= (Byte)(data.kivEmulatorDisable ? 0x2 : 0);
                data1 |= (Byte)(data.kivEmulatorSimulatePPS ? 32 : 0);
                data1 |= (Byte)(data.kivEmulatorC2XMessageMonitorEnable ? 64 : 0);
                data1 |= (Byte)(data.kivEmulatorX2CMessageMonitorEnable? 128 : 0);
                payload.Add(data1);

                return payload.ToArray();
            }

        }
    }
}
