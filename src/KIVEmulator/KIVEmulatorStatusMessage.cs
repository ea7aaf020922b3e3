/*
 * Decodes a status payload into statusData, choosing the layout by the Version inherited from the
 * base message. Version 1 carries five one-byte counters. Any other version widens the two CHSI
 * counters to 16-bit values, for seven bytes in all.
 */
using System;
using System.Xml.Serialization;

namespace Gdl90.KIVEmulator
{
    public class KIVEmulatorStatusMessage : Message
    {
        public KIVEmulatorStatusData statusData = new KIVEmulatorStatusData();

        public KIVEmulatorStatusMessage()
            : base()
        {
            // Set the message specific items
            MessageSubId = SubId.kivEmulatorStatus;
        }

        public KIVEmulatorStatusMessage(Message message)
            : base(message)
        {

        }

        override public Byte[] kivEmulatorPayload
        {
            set
            {
                // Version is read when the payload is assigned, so it must already hold the
                // header's value at that point.
                if(Version == 1)
                {
                    statusData.chsiMessagesReceived = value[0];
                    statusData.chsiMessagesTransmitted = value[1];
                    statusData.cryptoInterrogationDecryptRequests = value[2];
                    statusData.cryptoReplyEncryptRequests = value[3];
                    statusData.cryptoSetTimeOfDayRequests = value[4];
                }
                else
                {
                    // The low byte comes first: bytes 0x34, 0x12 give 0x1234. A payload shorter
                    // than the layout needs throws IndexOutOfRangeException.
                    statusData.chsiMessagesReceived = Convert.ToUInt16(value[0] | Convert.ToUInt16(value[1]) << 8);
                    statusData.chsiMessagesTransmitted = Convert.ToUInt16(value[2] | Convert.ToUInt16(value[3]) << 8);
                    statusData.cryptoInterrogationDecryptRequests = value[4];
                    statusData.cryptoReplyEncryptRequests = value[5];
                    statusData.cryptoSetTimeOfDayRequests = value[6];
                }
            }
        }
    }
}
