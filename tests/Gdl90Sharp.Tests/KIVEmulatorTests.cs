/*
 * Tests the KIV emulator message classes both ways: command objects go through Wire.Send and their
 * payload is compared byte for byte. Device reports are built by FromDevice and read back through
 * the typed classes. The crypto status and version info tests feed a control's own body back in as
 * a report, so each pair is checked against one shared layout.
 */
using System;
using System.Linq;
using Gdl90.KIVEmulator;
using Xunit;
using static Gdl90Sharp.Tests.Wire;
using Id = Gdl90.Message.Id;

namespace Gdl90Sharp.Tests
{
    public class KIVEmulatorTests
    {
        /// <summary>
        /// Prefixes the body with sub-id and version, so (kivEmulatorX2CMonitor, 1, 0xAA, 0xBB)
        /// becomes the payload 5, 1, 0xAA, 0xBB under id Mode5_Test.
        /// </summary>
        static Message FromDevice(Message.SubId subId, byte version, params byte[] payload)
        {
            return new Message(Receive(Id.Mode5_Test, Join(new byte[] { (byte)subId, version }, payload)));
        }

        [Fact]
        public void EmulatorCommandsAreBuiltAndReportsRead()
        {
            var setConfig = new KIVEmulatorSetConfigMessage { data = new KIVEmulatorConfigData { kivEmulatorDisable = true, kivEmulatorSimulatePPS = true, kivEmulatorX2CMessageMonitorEnable = true } };
            // The three flags share one byte, 0xA2 = 0x80 | 0x20 | 0x02, which the getConfig
            // report below decodes back to the same three flags with the other two clear.
            Assert.Equal(new byte[] { 0, 1, 0xA2 }, Send(setConfig).Payload);
            var request = new KIVEmulatorRequestMessage { requestedMsgSubID = Message.SubId.kivEmulatorCryptoStatus };
            Assert.Equal(new byte[] { 4, 1, 0x0B }, Send(request).Payload);
            Assert.Equal(new byte[] { 3, 1, 0xC0, 0xDE }, Send(new KIVEmulatorMode5PassthroughMessage { buffer = new byte[] { 0xC0, 0xDE } }).Payload);
            var transec = new KIVEmulatorTransecSetConfigMessage { data = new KIVEmulatorTransecSetData { fixedCVIControl = true, fixedCVI = 0x0102, pgResponseDelay_us = 3, idDataResponseDelay_us = 4 } };
            // Version 2 here: the body is the control flag 1, then fixedCVI 0x0102 low byte first
            // as 2, 1, then the two delays 3 and 4.
            Assert.Equal(new byte[] { 6, 2, 1, 2, 1, 3, 4 }, Send(transec).Payload);
            var tod = new KIVEmulatorTransecSetTODMessage { data = new KIVEmulatorTransecSetTOD { year = 26, day = 344, hour = 18, minute = 30, second = 15, tenths = 5, hundredths = 7 } };
            var sent = Send(tod);
            Assert.Equal(Id.Mode5_Test, sent.MessageId);
            // Day 344 is 0x0158, sent as 0x58, 0x01; the other fields are one byte each.
            Assert.Equal(new byte[] { 8, 1, 26, 0x58, 0x01, 18, 30, 15, 5, 7 }, sent.Payload);

            var getConfig = new KIVEmulatorGetConfigMessage(FromDevice(Message.SubId.kivEmulatorGetConfig, 1, 0xA2));
            Assert.False(getConfig.data.kivEmulatorUnavailable || getConfig.data.kivEmulatorC2XMessageMonitorEnable);
            Assert.True(getConfig.data.kivEmulatorDisable && getConfig.data.kivEmulatorSimulatePPS && getConfig.data.kivEmulatorX2CMessageMonitorEnable);

            // Same time layout as the set-TOD body, then cvi from 0x34, 0x12 as 0x1234, then four
            // single-byte stagger and spreading values.
            var transecGet = new KIVEmulatorTransecGetConfigMessage(FromDevice(Message.SubId.kivEmulatorTransecGetConfig, 1, 26, 0x58, 0x01, 18, 30, 15, 5, 7, 0x34, 0x12, 1, 2, 3, 4));
            KIVEmulatorTransecGetData t = transecGet.data;
            Assert.Equal(new object[] { (byte)26, (ushort)344, (byte)18, (byte)30, (byte)15, (byte)5, (byte)7, (ushort)0x1234, (byte)1, (byte)2, (byte)3, (byte)4 },
                new object[] { t.year, t.day, t.hour, t.minute, t.second, t.tenths, t.hundredths, t.cvi, t.interrogationStagger, t.interrogationSpreadingIndex, t.reportStagger, t.reportSpreadingIndex });

            var x2c = new KIVEmulatorX2CMonitorMessage(FromDevice(Message.SubId.kivEmulatorX2CMonitor, 1, 0xAA, 0xBB));
            // Monitor and passthrough bodies come back unchanged in buffer.
            Assert.Equal(new byte[] { 0xAA, 0xBB }, x2c.buffer);
            var c2x = new KIVEmulatorC2XMonitorMessage(FromDevice(Message.SubId.kivEmulatorC2XMonitor, 1, 0xCC));
            Assert.Equal(new byte[] { 0xCC }, c2x.buffer);
            var passthrough = new KIVEmulatorMode5PassthroughMessage(FromDevice(Message.SubId.kivEmulatorMode5Passthrough, 1, 0xC0, 0xDE));
            Assert.Equal(new byte[] { 0xC0, 0xDE }, passthrough.buffer);
        }

        [Fact]
        public void CryptoStatusAndVersionInfoReadBackWhatTheirControlsBuild()
        {
            var control = new KIVEmulatorCryptoStatusControlMessage { data = new KIVEmulatorCryptoStatusData { emulatorMode = true, rtcFail = true, powerRegFail = true, maintRequired = true, alarm = true, ibit = true, type1Initialized = true } };
            var sent = Send(control);
            // The seven set flags pack into the four body bytes 0x04, 0x81, 0x21, 0x81 after
            // sub-id 0x0A and version 1.
            Assert.Equal(new byte[] { 0x0A, 1, 0x04, 0x81, 0x21, 0x81 }, sent.Payload);
            // the emulator reports its crypto status in the layout that the control sets it with
            KIVEmulatorCryptoStatusData status = new KIVEmulatorCryptoStatusMessage(FromDevice(Message.SubId.kivEmulatorCryptoStatus, 1, sent.Payload.Skip(2).ToArray())).data;
            Assert.True(status.emulatorMode && status.rtcFail && status.powerRegFail && status.maintRequired && status.alarm && status.ibit && status.type1Initialized);
            // Flags the control left unset read back false.
            Assert.False(status.timeSource || status.batteryLow || status.zeroize || status.fill);

            var set = new KIVEmulatorSetVersionInfoMessage();
            set.data.coreModuleVersion = 0x01020304;
            set.data.interfaceFPGAFirmwareVersion = 0xA0B0C0D0;
            set.data.powerCCAVersion = 7;
            sent = Send(set);
            // Two header bytes plus a 40-byte version info body.
            Assert.Equal(42, sent.Payload.Length);
            KIVEmulatorVersionInfo info = new KIVEmulatorGetVersionInfoMessage(FromDevice(Message.SubId.kivEmulatorGetVersionInfo, 1, sent.Payload.Skip(2).ToArray())).data;
            Assert.Equal(0x01020304u, info.coreModuleVersion);
            Assert.Equal(0xA0B0C0D0u, info.interfaceFPGAFirmwareVersion);
            Assert.Equal(7u, info.powerCCAVersion);
            // spare was never set, so it reads back as zero.
            Assert.Equal(0u, info.spare);
        }

        /// <summary>
        /// Version 1 holds each of the five counters in one byte; version 2 widens the first two to
        /// 16 bits, low byte first, so 0x10, 0x01 reads as 0x0110.
        /// </summary>
        [Theory]
        [InlineData(1, new byte[] { 0x10, 0x20, 3, 4, 5 }, 0x10, 0x20, 3, 4, 5)]
        [InlineData(2, new byte[] { 0x10, 0x01, 0x20, 0x02, 3, 4, 5 }, 0x0110, 0x0220, 3, 4, 5)]
        public void StatusReadsBothVersionLayouts(byte version, byte[] payload, int received, int transmitted, int decrypts, int encrypts, int setTods)
        {
            KIVEmulatorStatusData status = new KIVEmulatorStatusMessage(FromDevice(Message.SubId.kivEmulatorStatus, version, payload)).statusData;
            Assert.Equal(new[] { received, transmitted, decrypts, encrypts, setTods },
                new int[] { status.chsiMessagesReceived, status.chsiMessagesTransmitted, status.cryptoInterrogationDecryptRequests, status.cryptoReplyEncryptRequests, status.cryptoSetTimeOfDayRequests });
        }
    }
}
