/*
 * Defines the two test mode messages. The request has an empty payload and only sets its subtype.
 * The report packs six flags into bits 0 to 5 of one byte, followed by a four-byte frequency in
 * host byte order, for five bytes in all. Its setter unpacks the same layout bit by bit.
 */
using System.Collections.Generic;
using System;

namespace Gdl90.LorvoRo
{
    public class TestModeRequestMessage : Message
    {
        public override byte[] lorvoroPayload
        {
            get
            {
                // The request has no fields, so its payload is always zero bytes long.
                List<byte> list = new List<byte>();
                return list.ToArray();

            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public TestModeRequestMessage()
        {
            MessageSubtype = Message.SubType.TESTMODE_REQUEST;
            return;
        }

        public TestModeRequestMessage(Message message) : base(message) { }
    }

    public class TestModeReportMessage : Message
    {
        public bool TestModeEnabled;
        public bool PRNModulationEnabled;
        public bool ConstantTransmissionEnabled;
        public bool ConstantFrequencyEnabled;
        public bool receiveModeEnabled;
        public bool tsgMode;
        public UInt32 frequency_Hz;

        public override byte[] lorvoroPayload
        {
            get
            {
                List<byte> list = new List<byte>();
                // Bit layout: 1 test mode, 2 PRN modulation, 4 constant transmission, 8 constant
                // frequency, 16 receive mode, 32 tsg mode. Bits 6 and 7 stay zero. For example,
                // test mode and receive mode on gives 17.
                byte val = 0;
                val |= (byte)(TestModeEnabled ? 1 : 0);
                val |= (byte)(PRNModulationEnabled ? 2 : 0);
                val |= (byte)(ConstantTransmissionEnabled ? 4 : 0);
                val |= (byte)(ConstantFrequencyEnabled ? 8 : 0);
                val |= (byte)(receiveModeEnabled ? 16 : 0);
                val |= (byte)(tsgMode ? 32 : 0);
                list.Add(val);

                list.AddRange(BitConverter.GetBytes(frequency_Hz));
                return list.ToArray();

            }
            set
            {
                // Bits 6 and 7 of the flag byte are ignored. The frequency is read from bytes 1 to
                // 4, so the payload needs at least five bytes.
                int payloadIndex = 0;
                TestModeEnabled = (value[payloadIndex] & 1) > 0 ? true : false;
                PRNModulationEnabled = (value[payloadIndex] & 2) > 0 ? true : false;
                ConstantTransmissionEnabled = (value[payloadIndex] & 4) > 0 ? true : false;
                ConstantFrequencyEnabled = (value[payloadIndex] & 8) > 0 ? true : false;
                receiveModeEnabled = (value[payloadIndex] & 16) > 0 ? true : false;
                tsgMode = (value[payloadIndex] & 32) > 0 ? true : false;
                payloadIndex++;

                frequency_Hz = BitConverter.ToUInt32(value, payloadIndex);
                return;
            }
        }

        public TestModeReportMessage()
        {
            MessageSubtype = Message.SubType.TESTMODE_REPORT;
            return;
        }

        public TestModeReportMessage(Message message) : base(message) { }
    }
}
