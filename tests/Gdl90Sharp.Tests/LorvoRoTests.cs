/*
 * Round-trips LorvoRo messages through the Wire helpers and checks what comes back. Most checks
 * build a message and pass it through SendLorvoRo, which asserts the Lorvoro id and rewraps the
 * received frame as a LorvoRo Message. The result then goes to the specific message type's
 * constructor, and the fields are compared. Link stats are instead parsed from a payload assembled
 * byte by byte with Receive. The envelope test checks that an inner message's id, subtype, source
 * node and payload are carried. The last test feeds a masked hop table whose indices overrun its
 * total into a fresh message's Payload setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdl90.LorvoRo;
using Xunit;
using static Gdl90Sharp.Tests.Wire;
using Id = Gdl90.Message.Id;

namespace Gdl90Sharp.Tests
{
    public class LorvoRoTests
    {
        // Sent, and taken back by the other end as the family's base class
        static Message SendLorvoRo(Message message)
        {
            var received = Send(message);
            Assert.Equal(Id.Lorvoro, received.MessageId);
            // Rewrapping as the family's Message lets callers pass the result straight to a
            // subtype constructor such as ConfigReportMessage(Message), or read its Payload.
            return new Message(received);
        }

        [Fact]
        public void RequestsAndReportsGoBothWays()
        {
            // The request carries no fields, so its payload is the one subtype byte; the envelope
            // test sees the same 0x02 as REQUEST_CONFIG.
            Assert.Equal(new byte[] { 0x02 }, SendLorvoRo(new RequestConfigMessage()).Payload);
            var config = new ConfigReportMessage();
            // The three baud rates differ from one another, so a swap between ports fails the
            // whole-config comparison below.
            config.deviceConfig = new ConfigReportMessage.DeviceConfig { stationType = ConfigReportMessage.StationType.Airborne, utcPulsePolarity = ConfigReportMessage.UTCPulseType.Negative,
                UserPortBaudRate = 115200, GPSPortBaudRate = 9600, ControlPortBaudRate = 57600, framerStaleEnabled = true, framerMTU = 200 };
            Assert.Equal(config.deviceConfig, new ConfigReportMessage(SendLorvoRo(config)).deviceConfig);

            // The request is sent, parsed back and its two fields read, so both the table id and
            // the first channel must survive the round trip.
            var hopRequest = new RequestHopTableMessage(SendLorvoRo(new RequestHopTableMessage { tableID = Message.HopTableType.Secondary, firstHopChannelRequested = 25 }));
            Assert.Equal(Message.HopTableType.Secondary, hopRequest.tableID);
            Assert.Equal(25, hopRequest.firstHopChannelRequested);
            // Only 25 of the 50 channels travel in this report. A fresh message's hopTable already
            // has an entry at index 24, and the parsed list holds numHopChannelsInMsg entries, so
            // index 24 is the last one carried.
            var hops = new HopTableReportMessage { tableID = Message.HopTableType.Primary, totalNumHopChannels = 50, numHopChannelsInMsg = 25 };
            hops.hopTable[24] = new HopTableReportMessage.HopEntry { frequency_hz = 915000000, syncWord = 0x12345678 };
            var hopsBack = new HopTableReportMessage(SendLorvoRo(hops));
            Assert.Equal(25, hopsBack.hopTable.Count);
            Assert.Equal(915000000u, hopsBack.hopTable[24].frequency_hz);
            Assert.Equal(0x12345678u, hopsBack.hopTable[24].syncWord);

            Assert.Equal(Message.HopTableType.Primary, new HopTableRequestV2Message(SendLorvoRo(new HopTableRequestV2Message { tableID = Message.HopTableType.Primary })).tableID);
            // The V2 report carries no counts. A fresh one already has 50 entries, changed here in
            // place, and the parsed one has 50 as well, with index 49 as its last.
            var hopsV2 = new HopTableReportV2Message { tableID = Message.HopTableType.Static };
            hopsV2.hopTable[49].channel = 63;
            hopsV2.hopTable[49].syncWord = 0x1B;
            var hopsV2Back = new HopTableReportV2Message(SendLorvoRo(hopsV2));
            Assert.Equal(50, hopsV2Back.hopTable.Count);
            Assert.Equal(63, hopsV2Back.hopTable[49].channel);
            Assert.Equal(0x1B, hopsV2Back.hopTable[49].syncWord);

            var maskedRequest = new MaskedHopTableRequestMessage(SendLorvoRo(new MaskedHopTableRequestMessage { tableID = Message.HopTableType.Secondary, firstHopChannelRequested = 21 }));
            // messageFormatVersion is never set on the request, yet it comes back as 1. The byte
            // casts give the expected values the types of the fields, so the boxed values compare
            // equal element by element.
            Assert.Equal(new object[] { (byte)1, Message.HopTableType.Secondary, (byte)21 }, new object[] { maskedRequest.messageFormatVersion, maskedRequest.tableID, maskedRequest.firstHopChannelRequested });
            // With 42 channels in all and 21 per message starting at index 21, this message
            // carries channels 21 to 41, and hopTable[20] is the last of its 21 entries. rxEnable
            // is left unset and must come back false next to txEnable true.
            var masked = new MaskedHopTableCfgDataMessage { tableID = Message.HopTableType.Primary, totalNumHopChannels = 42, numHopChannelsInMsg = 21, firstHopChannelIndex = 21 };
            masked.hopTable[20] = new MaskedHopTableCfgDataMessage.MaskedHopEntry { frequency_hz = 902000000, syncWord = 7, txEnable = true };
            var maskedBack = new MaskedHopTableCfgDataMessage(SendLorvoRo(masked));
            Assert.Equal(21, maskedBack.firstHopChannelIndex);
            Assert.Equal(21, maskedBack.hopTable.Count);
            Assert.True(maskedBack.hopTable[20].txEnable);
            Assert.False(maskedBack.hopTable[20].rxEnable);
            Assert.Equal(902000000u, maskedBack.hopTable[20].frequency_hz);

            // A subtype byte followed by a format version of 1, the same two leading bytes that
            // the link-stats payload below starts with (0x0E, 1).
            Assert.Equal(new byte[] { 0x0A, 1 }, SendLorvoRo(new TxRxMaskRequestMessage()).Payload);
            // Both mask tables start with 50 enabled entries. Only entry 3 of the transmit mask
            // and entry 49 of the receive mask are turned off, so the expected sequences are true
            // everywhere but those indices.
            var mask = new TxRxMaskCfgDataMessage { mode = TxRxMaskCfgDataMessage.TXRXMASK_MODE.TXRXMASK_MODE_OVERRIDE };
            mask.txMaskTable[3].enabled = false;
            mask.rxMaskTable[49].enabled = false;
            var maskBack = new TxRxMaskCfgDataMessage(SendLorvoRo(mask));
            Assert.Equal(TxRxMaskCfgDataMessage.TXRXMASK_MODE.TXRXMASK_MODE_OVERRIDE, maskBack.mode);
            Assert.Equal(Enumerable.Range(0, 50).Select(i => i != 3), maskBack.txMaskTable.Select(e => e.enabled));
            Assert.Equal(Enumerable.Range(0, 50).Select(i => i != 49), maskBack.rxMaskTable.Select(e => e.enabled));

            Assert.Equal(new byte[] { 0x06 }, SendLorvoRo(new TestModeRequestMessage()).Payload);
            // PRNModulationEnabled is left unset; asserting it false beside three true flags
            // checks that the flags are carried separately.
            var testMode = new TestModeReportMessage(SendLorvoRo(new TestModeReportMessage { TestModeEnabled = true, ConstantFrequencyEnabled = true, tsgMode = true, frequency_Hz = 915000000 }));
            Assert.True(testMode.TestModeEnabled && testMode.ConstantFrequencyEnabled && testMode.tsgMode && !testMode.PRNModulationEnabled);
            Assert.Equal(915000000u, testMode.frequency_Hz);

            // Node ids are five-byte arrays; featureFlags and the age-out value are compared as
            // numbers after the round trip.
            var advancedConfig = new AdvancedConfigDataMessage { localNodeId = new byte[] { 1, 2, 3, 4, 5 }, remoteNodeId = new byte[] { 6, 7, 8, 9, 10 }, featureFlags = 0x11, transmitQueueAgeOut = 6000 };
            var advancedConfigBack = new AdvancedConfigDataMessage(SendLorvoRo(advancedConfig));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, advancedConfigBack.localNodeId);
            Assert.Equal(new byte[] { 6, 7, 8, 9, 10 }, advancedConfigBack.remoteNodeId);
            Assert.Equal(0x11, advancedConfigBack.featureFlags);
            Assert.Equal(6000, advancedConfigBack.transmitQueueAgeOut);
            Assert.Equal(1, new AdvancedConfigRequestMessage(SendLorvoRo(new AdvancedConfigRequestMessage())).messageFormatVersion);
            Assert.Equal(1, new TestConfigRequestMessage(SendLorvoRo(new TestConfigRequestMessage())).messageFormatVersion);
            // resetStats is not set and must stay false while loopback comes back true.
            var testConfig = new TestConfigDataMessage(SendLorvoRo(new TestConfigDataMessage { transmitPower = 20, loopback = true }));
            Assert.Equal(20, testConfig.transmitPower);
            Assert.True(testConfig.loopback);
            Assert.False(testConfig.resetStats);

            // 0x7E is the GDL 90 frame flag byte, so putting it in user data checks that a data
            // byte equal to the frame delimiter survives sending intact.
            var user = new UserDataMessage(SendLorvoRo(new UserDataMessage { userData = new byte[] { 0x7E, 2, 3 }, sequence = 0x01020304 }));
            Assert.Equal(new byte[] { 0x7E, 2, 3 }, user.userData);
            Assert.Equal(0x01020304u, user.sequence);
            // msgLength counts the three data bytes plus the four sequence bytes: 3 + 4 = 7.
            Assert.Equal(7, user.msgLength);
        }

        [Fact]
        public void StatusReportsGoBothWaysAndLinkStatsAreRead()
        {
            // local and remote are separate blocks. Values are set in both, so a mix-up between
            // them fails the asserts below.
            var status = new StatusMessage();
            status.local.Latitude_ddE7 = 447070000;
            status.local.TxFrames = 500;
            status.local.SecondaryRadioLinkStatus = true;
            status.remote.PrimaryAvgRSSI_dbE2 = -9000;
            status.remote.SecondaryMissedRx = 7;
            var statusBack = new StatusMessage(SendLorvoRo(status));
            Assert.Equal(447070000, statusBack.local.Latitude_ddE7);
            Assert.Equal(500, statusBack.local.TxFrames);
            Assert.True(statusBack.local.SecondaryRadioLinkStatus);
            // Only the secondary link flag was set, so the primary flag in the same block must
            // read false.
            Assert.False(statusBack.local.PrimaryRadioLinkStatus);
            Assert.Equal(-9000, statusBack.remote.PrimaryAvgRSSI_dbE2);
            Assert.Equal(7, statusBack.remote.SecondaryMissedRx);

            // The board temperature is negative to exercise a signed field. The timestamp's eight
            // bytes all differ, so any reordering of them changes the value read back.
            var advanced = new AdvancedStatusMessage { version = 3, localBoardTemp = -5, remotePPSSync = AdvancedStatusMessage.RADIO_SYNC_SOURCE.HW_TIM, radioFaultCode = 5, isRemoteFault = true };
            advanced.remote.GpsSatellites = 11;
            advanced.localDataSource.timestamp = 0x0102030405060708;
            advanced.remoteDataSource.deviceId = new byte[] { 1, 2, 3, 4, 5 };
            var advancedBack = new AdvancedStatusMessage(SendLorvoRo(advanced));
            Assert.Equal(11, advancedBack.remote.GpsSatellites);
            Assert.Equal(0x0102030405060708UL, advancedBack.localDataSource.timestamp);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, advancedBack.remoteDataSource.deviceId);
            Assert.Equal(-5, advancedBack.localBoardTemp);
            Assert.Equal(AdvancedStatusMessage.RADIO_SYNC_SOURCE.HW_TIM, advancedBack.remotePPSSync);
            Assert.Equal(5, advancedBack.radioFaultCode);
            Assert.True(advancedBack.isRemoteFault);

            // The 82-byte stats block is filled with BitConverter in machine byte order. It holds
            // latitude at 0, GpsFix at 36, TxFrames at 38, the link-status byte at 44 with bit 0
            // for the primary link, and the primary average RSSI at 66; all other bytes stay zero.
            byte[] stats = new byte[82];
            BitConverter.GetBytes(447070000).CopyTo(stats, 0);
            stats[36] = 3;
            BitConverter.GetBytes((ushort)500).CopyTo(stats, 38);
            stats[44] = 0x01;
            BitConverter.GetBytes((short)-9000).CopyTo(stats, 66);
            // The header ahead of the stats holds subtype 0x0E, format version 1, firmware major,
            // minor and build as 2, 3 and 4, then the two four-byte node ids.
            var link = new LinkStatsMessage(new Message(Receive(Id.Lorvoro, Join(new byte[] { 0x0E, 1, 2, 3, 4, 0x01, 0x02, 0x03, 0x04, 0x0A, 0x0B, 0x0C, 0x0D }, stats))));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, new[] { link.messageFormatVersion, link.fwMajor, link.fwMinor, link.fwBuild });
            // The node id bytes 01 02 03 04 read as 0x01020304, high byte first. The stats fields
            // after them are read in the BitConverter order they were written in.
            Assert.Equal(0x01020304u, link.localNodeId);
            Assert.Equal(0x0A0B0C0Du, link.remoteNodeId);
            Assert.Equal(447070000, link.lorvoroStats.Latitude_ddE7);
            Assert.Equal(3, link.lorvoroStats.GpsFix);
            Assert.Equal(500, link.lorvoroStats.TxFrames);
            Assert.True(link.lorvoroStats.PrimaryRadioLinkStatus);
            Assert.Equal(-9000, link.lorvoroStats.PrimaryAvgRSSI_dbE2);
        }

        [Fact]
        public void EnvelopeCarriesAMessageToAnotherNode()
        {
            // An envelope built from just the inner message uses LORVORO_NODE_SVC_LYR as its
            // source node. Its length of 2 is one id byte plus the one-byte REQUEST_CONFIG
            // payload.
            var envelope = new EnvelopeMessage(SendLorvoRo(new EnvelopeMessage(new RequestConfigMessage())));
            Assert.Equal(Message.SubType.ROUTE_ENVELOPE, envelope.MessageSubtype);
            Assert.Equal(2, envelope.length);
            Assert.Equal(Id.Lorvoro, envelope.getEnvelopedType());
            Assert.Equal(Message.SubType.REQUEST_CONFIG, envelope.getEnvelopedSubType());
            Assert.Equal(Message.LorvoRoNodeType.LORVORO_NODE_SVC_LYR, envelope.getSourceNode());
            Assert.Equal(new byte[] { 0x02 }, envelope.innerMessagePayload);

            // Any message, enveloped for another node: id and payload, without the CRC
            var userData = new UserDataMessage(new List<byte> { 0xAA, 0xBB }, 0);
            var sent = new EnvelopeMessage(userData, Message.LorvoRoNodeType.LORVORO_NODE_SVC_LYR, Message.LorvoRoNodeType.LORVORO_NODE_REMOTE);
            envelope = new EnvelopeMessage(SendLorvoRo(sent));
            // The length the sender computed must equal the one parsed back; enveloped user data
            // comes to 10 bytes, against 2 for the config request.
            Assert.Equal(sent.length, envelope.length);
            Assert.Equal(10, envelope.length);
            // The inner payload is rebuilt into a LorvoRo Message and parsed as user data, so the
            // enveloped bytes must form a complete UserDataMessage payload.
            Assert.Equal(new byte[] { 0xAA, 0xBB }, new UserDataMessage(new Message(envelope.innerMessagePayload.ToList())).userData);
            // The bool overload keeps SVC_LYR as the source, and the inner subtype read from the
            // envelope is USER_DATA.
            envelope = new EnvelopeMessage(SendLorvoRo(new EnvelopeMessage(userData, true)));
            Assert.Equal(Message.SubType.USER_DATA, envelope.getEnvelopedSubType());
            Assert.Equal(Message.LorvoRoNodeType.LORVORO_NODE_SVC_LYR, envelope.getSourceNode());

            // Another payload for the same enveloped message keeps its id
            sent.innerMessagePayload = new RequestConfigMessage().Payload;
            envelope = new EnvelopeMessage(SendLorvoRo(sent));
            Assert.Equal(Id.Lorvoro, envelope.getEnvelopedType());
            // Only the payload changed on sent, so the envelope now carries REQUEST_CONFIG's
            // single 0x02 byte under the id taken from the user data message.
            Assert.Equal(new byte[] { 0x02 }, envelope.innerMessagePayload);
        }

        [Fact]
        public void MaskedHopTableWithIndicesOutOfRangeThrowsAndResets()
        {
            // Starting at channel 45 with 10 channels runs to channel 54, past the 50 channels in
            // the table.
            var bad = new MaskedHopTableCfgDataMessage { tableID = Message.HopTableType.Primary, totalNumHopChannels = 50, numHopChannelsInMsg = 10, firstHopChannelIndex = 45 };
            // A fresh message's hopTable holds 21 entries; removing 11 from index 10 leaves 10,
            // matching numHopChannelsInMsg. Sending is expected to succeed, and the rejection
            // comes only when the payload is parsed.
            bad.hopTable.RemoveRange(10, 11);
            Message received = SendLorvoRo(bad);

            var message = new MaskedHopTableCfgDataMessage { tableID = Message.HopTableType.Secondary, totalNumHopChannels = 21, numHopChannelsInMsg = 21 };
            // Setting Payload throws on a message that already holds Secondary and 21 channels.
            // Afterwards all five fields are back at zero and Static, rather than keeping either
            // the old values or the partly read new ones.
            Assert.Throws<ArgumentException>(() => message.Payload = received.Payload);
            Assert.Equal(new object[] { (byte)0, Message.HopTableType.Static, (byte)0, (byte)0, (byte)0 },
                new object[] { message.messageFormatVersion, message.tableID, message.totalNumHopChannels, message.numHopChannelsInMsg, message.firstHopChannelIndex });
        }
    }
}
