/*
 * Serialises a KIVEmulatorTransecSetTOD into an eight-byte payload. The bytes are year, then day
 * as two bytes, then hour, minute, second, tenths and hundredths.
 */
using System;
using System.Collections.Generic;

namespace Gdl90.KIVEmulator
{
    public class KIVEmulatorTransecSetTODMessage : KIVEmulator.Message
    {
        // specific class definition
        public KIVEmulatorTransecSetTOD data;

        public KIVEmulatorTransecSetTODMessage()
            : base()
        {
            // Set the message specific items
            MessageSubId = KIVEmulator.Message.SubId.kivEmulatorTransecSetTOD;
        }

        public KIVEmulatorTransecSetTODMessage(KIVEmulator.Message message)
            : base(message)
        {

        }

        override public Byte[] kivEmulatorPayload
        {
            get
            {
                // The day is split low byte first, so day 300 (0x012C) goes out as 0x2C then 0x01.
                // The data field must be set before the payload is read.
                return new List<Byte>{data.year,(Byte)(data.day &0xFF), (Byte)(data.day>>8),data.hour,data.minute,data.second,data.tenths,data.hundredths}.ToArray();
            }
        }
    }
}
