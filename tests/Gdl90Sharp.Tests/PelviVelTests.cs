/*
 * Tests the pelviVel message family. In these tests each pelviVel payload starts with a 0x41 byte,
 * a subtype and a version: FromDevice prepends them to payloads received, and Sent checks and
 * strips them from what the library builds. Configuration, setup and report layouts are checked
 * for field offsets, byte order, padding, version-dependent length and 0xFF for unset fields.
 * Statistics browsing is traced across three replies: member names and type codes from one reply
 * decide how the value bytes of another are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gdl90.pelviVel;
using Xunit;
using static Gdl90Sharp.Tests.Wire;
using Id = Gdl90.Message.Id;

namespace Gdl90Sharp.Tests
{
    public class PelviVelTests
    {
        /// <summary>
        /// Builds a pelviVel message as the device would send it. The signature, subtype and
        /// version go in front of the given fields, and Receive frames them under the pelviVel id.
        /// </summary>
        static Message FromDevice(Message.Subtype subtype, byte version, params byte[] payload)
        {
            return new Message(Receive(Id.pelviVel, Join(new byte[] { 0x41, (byte)subtype, version }, payload)));
        }

        // pelviVel payload of what the library sends, after signature, subtype and version
        static byte[] Sent(Message message, Message.Subtype subtype, byte version)
        {
            // Checks the three header bytes of what the library built and returns only the fields
            // after them, so the expected byte arrays in the tests leave the header out.
            var sent = Send(message);
            Assert.Equal(Id.pelviVel, sent.MessageId);
            Assert.Equal(new byte[] { 0x41, (byte)subtype, version }, sent.Payload.Take(3));
            return sent.Payload.Skip(3).ToArray();
        }

        // A version 8 configuration report, its 16-bit fields big-endian as its parser reads them
        static byte[] ConfigReportPayload()
        {
            // 16-bit fields are written high byte first. The UUID, the CRC and the four closing
            // ushorts come from BitConverter in machine order, so this report is read in both byte
            // orders.
            return Join(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 0x01, 0x02, 7, 3, 1, 2, 0, 1, 0x03, 0x20, 0x12, 0x00, 5, 6, 1, 0 },
                Encoding.ASCII.GetBytes("FP000042"), new byte[] { 1, 2, 3, 4 },
                new byte[] { 7, 8, 9, 0x01, 0x02, 0x03, 0x04 }, new byte[] { 10, 11, 12, 0x05, 0x06, 0x07, 0x08 },
                Encoding.ASCII.GetBytes("N825V   "), new byte[] { 0xA1, 0xB2, 0xC3 }, BitConverter.GetBytes(0x1122334455667788UL),
                new byte[] { 1, 0x03, 0x01, 9, 30, 60, 0x00, 0x64, 4, 2, 0xFF, 0xFF, 0xFF, 0x9C },
                BitConverter.GetBytes(0xDEADBEEFu), BitConverter.GetBytes(0x01020304u),
                BitConverter.GetBytes((ushort)100), BitConverter.GetBytes((ushort)900), BitConverter.GetBytes((ushort)3), BitConverter.GetBytes((ushort)42));
        }

        [Fact]
        public void DeviceSetupIsBuiltAndReportsRead()
        {
            var config = new ConfigMessage { IcaoAddress = 0xA1B2C3, EmitterCategory = 1, Callsign = "N825V", StallSpeed = 50, AircraftLengthWidth = 7, GpsAntennaOffset = 3 };
            // The ICAO address goes out as its three bytes, high byte first: A1 B2 C3.
            Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3 }, Sent(config, Message.Subtype.Config, 1).Take(3));
            var configBack = new ConfigMessage(new Message(Send(config)));
            Assert.Equal(0xA1B2C3u, configBack.IcaoAddress);
            // The callsign comes back space-padded to eight characters.
            Assert.Equal("N825V   ", configBack.Callsign);
            // These three properties are bytes, so new[] gives a byte[] to compare against.
            Assert.Equal(new byte[] { 50, 7, 3 }, new[] { configBack.StallSpeed, configBack.AircraftLengthWidth, configBack.GpsAntennaOffset });

            // Com2 left unset
            var setup = new SetupMessage { SIL = 1, SDA = 2, SniffThreshold = 0x0102, DefaultVfrCode = 0x1200, FlightPlanId = "FP42", Com1 = new ComConfig(new byte[] { 7, 8, 9, 0x01, 0x02, 0x03, 0x04 }),
                LedState = LedFunction.Status | LedFunction.AircraftAnticollision, TmPressureAtitudeTolerance = 0x0708, ProductHardwareId = 0x090A, AntiCollisionNumPulses = 0x0B0C, InitialFlightPlanId = 0x0506 };
            // A version 10 setup is 61 bytes after the header. It starts with SIL and SDA, then
            // the sniff threshold high byte first, and the flight plan id padded to eight
            // characters at offset 12. Com1 sits at 24 to 30 and the unset Com2 as seven zeros at
            // 31 to 37. The LED state is 0b101 at offset 40, and InitialFlightPlanId 0x0506 fills
            // the last two bytes.
            byte[] payload = Sent(setup, Message.Subtype.Setup, 10);
            Assert.Equal(61, payload.Length);
            Assert.Equal(new byte[] { 1, 2, 0x01, 0x02 }, payload.Take(4));
            Assert.Equal(Encoding.ASCII.GetBytes("FP42    "), payload.Skip(12).Take(8));
            Assert.Equal(new byte[] { 7, 8, 9, 0x01, 0x02, 0x03, 0x04 }, payload.Skip(24).Take(7));
            Assert.Equal(new byte[7], payload.Skip(31).Take(7));
            Assert.Equal(0b101, payload[40]);
            Assert.Equal(new byte[] { 0x05, 0x06 }, payload.Skip(59));
            // a setup read from the device goes back to it unchanged
            Assert.Equal(payload, Sent(new SetupMessage(FromDevice(Message.Subtype.Setup, 10, payload)), Message.Subtype.Setup, 10));

            // A version 8 report that is parsed and sent back must match ConfigReportPayload
            // exactly, so every field it reads is also written in the same place, width and byte
            // order.
            var report = new ConfigReportMessage(FromDevice(Message.Subtype.ConfigReport, 8, ConfigReportPayload()));
            Assert.Equal(ConfigReportMessage.pelviVelGnssType.FyxNav, report.GnssType);
            Assert.Equal(0x0102, report.StallSpeed);
            Assert.Equal(0x1200, report.DefaultVfrCode);
            Assert.Equal("FP000042", report.FlightPlanId);
            Assert.Equal(0x0708, report.Com2.OutProtocol);
            Assert.Equal("N825V   ", report.ConfiguredCallsign);
            Assert.Equal(0xA1B2C3u, report.ConfiguredIcao);
            Assert.Equal(0x1122334455667788UL, report.DeviceUuid);
            Assert.Equal(LedFunction.Status | LedFunction.AircraftPosition, report.LedCapability);
            Assert.Equal(100, report.TmPressureAtitudeTolerance);
            Assert.Equal(-100, report.PressureSensorCalibrationOffset);
            Assert.Equal(0xDEADBEEFu, report.DeviceCrc);
            Assert.Equal(900, report.AntiCollisionTimeBetweenPulses);
            Assert.Equal(42, report.InitialFlightPlanId);
            Assert.Equal(ConfigReportPayload(), Sent(report, Message.Subtype.ConfigReport, 8));
            // flight plan id and callsign are padded to their eight characters, unset Com ports go out as zeros
            payload = Sent(new ConfigReportMessage { FlightPlanId = "FP42" }, Message.Subtype.ConfigReport, 8);
            Assert.Equal(102, payload.Length);
            Assert.Equal(Encoding.ASCII.GetBytes("FP42    "), payload.Skip(27).Take(8));
            Assert.Equal(Join(new byte[14], Encoding.ASCII.GetBytes("        ")), payload.Skip(39).Take(22));

            // GpsSvInUse is the third byte and GpsFix the fifth; after 27 zero bytes the flight
            // plan id starts at 5 + 27 = 32.
            var status = new StatusReportMessage(FromDevice(Message.Subtype.StatusReport, 1, Join(new byte[] { 0, 0, 11, 0, 3 }, new byte[27], Encoding.ASCII.GetBytes("FP000042"))));
            Assert.Equal(11, status.GpsSvInUse);
            Assert.Equal(3, status.GpsFix);
            Assert.Equal("FP000042", status.FlightPlanId);

            // Three ints in BitConverter order, then the sniffed altitude age of 12 and a valid
            // byte of 1.
            var baro = new BaroPressureCalibrationReportMessage(FromDevice(Message.Subtype.BaroPressureCalibrationReport, 1,
                Join(BitConverter.GetBytes(5000), BitConverter.GetBytes(-25), BitConverter.GetBytes(4975), new byte[] { 12, 1 })));
            Assert.Equal(new[] { 5000, -25, 4975 }, new[] { baro.BaroSensorAltitude, baro.BaroCalibrationOffset, baro.LastSniffedAltitude });
            Assert.Equal(12, baro.SniffedAltitudeAge);
            Assert.True(baro.SniffedAltitudeValid);

            var provision = new TransponderProvisionMessage { hwId = 0x0102, comOneRate = 3, comTwoOutProtocol = 0x0405, baroTrimLow = -20, baroTrimHigh = 30 };
            // Twenty field bytes; baroTrimLow is negative, so the round trip also checks a signed
            // field.
            Assert.Equal(20, Sent(provision, Message.Subtype.TransponderProvision, 1).Length);
            var provisionBack = new TransponderProvisionMessage(new Message(Send(provision)));
            Assert.Equal(new[] { 0x0102, 3, 0x0405, -20, 30 }, new int[] { provisionBack.hwId, provisionBack.comOneRate, provisionBack.comTwoOutProtocol, provisionBack.baroTrimLow, provisionBack.baroTrimHigh });

            var update = new UpdateModeMessage { baudRate = 115200, updateDeviceDepth = 2 };
            // 115200 is 0x0001C200, written high byte first as 00 01 C2 00, then the device depth
            // 2.
            Assert.Equal(new byte[] { 0x00, 0x01, 0xC2, 0x00, 2 }, Sent(update, Message.Subtype.UpdateMode, 2));
            var updateReport = new UpdateModeMessage(FromDevice(Message.Subtype.UpdateMode, 2, 0x00, 0x01, 0xC2, 0x00, 1));
            Assert.Equal(115200u, updateReport.baudRate);
            Assert.Equal(1, updateReport.updateDeviceDepth);

            var mops = new MopsTestModeMessage { TestModeId = 3, Duration = 60, TestOption = 0x01020304, TestPayload = new byte[] { 0xEE } };
            // Unlike the baud rate, TestOption 0x01020304 goes out low byte first as 04 03 02 01.
            // It follows the test mode id and the duration, and the test payload bytes come last.
            Assert.Equal(new byte[] { 3, 60, 4, 3, 2, 1, 0xEE }, Sent(mops, Message.Subtype.MopsTestMode, 1));
            var solicit = new SolicitResponseMessage { RequestId = Id.pelviVel, RequestSubtype = Message.Subtype.WiFiConfigReport };
            // The request names the message wanted: 0x3B for the pelviVel id and 18 for
            // WiFiConfigReport.
            Assert.Equal(new byte[] { 0x3B, 18 }, Sent(solicit, Message.Subtype.SolicitResponse, 1));

            // The fields are a six-byte MAC, a 33-byte SSID and a 64-byte passphrase, both padded
            // with NULs, then a one-byte power.
            var wifi = new WifiConfigReportMessage(FromDevice(Message.Subtype.WiFiConfigReport, 1, Join(new byte[] { 1, 2, 3, 4, 5, 6 },
                Encoding.ASCII.GetBytes("hangar".PadRight(33, '\0')), Encoding.ASCII.GetBytes("secret".PadRight(64, '\0')), new byte[] { 20 })));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, wifi.MacAddress);
            // The strings keep their padding NULs, so the test trims them before comparing.
            Assert.Equal("hangar", wifi.Ssid.TrimEnd('\0'));
            Assert.Equal("secret", wifi.Passphrase.TrimEnd('\0'));
            Assert.Equal(20, wifi.Power);

            // what the caller leaves unset goes out as 0xFF
            payload = Sent(new WifiConfigSetupMessage { Ssid = "hangar" }, Message.Subtype.WiFiConfigSetup, 1);
            // Six bytes of MAC, the 33-byte SSID, 65 bytes after it and a closing zero make 6 + 33
            // + 65 + 1 = 105 bytes.
            Assert.Equal(Join(Enumerable.Repeat((byte)0xFF, 6), Encoding.ASCII.GetBytes("hangar".PadRight(33, '\0')), Enumerable.Repeat((byte)0xFF, 65), new byte[] { 0 }), payload);
        }

        [Fact]
        public void LowerVersionsStopAtTheirEnd()
        {
            // Version 2 stops after Com2: 27 leading bytes, the eight-character flight plan id, 4
            // bytes, then two 7-byte Com blocks, so 27 + 8 + 4 + 7 + 7 = 53. Com2.Physical, its
            // first byte, reads 12. The callsign and ICAO that follow in version 8 stay null and
            // 0.
            var report = new ConfigReportMessage(FromDevice(Message.Subtype.ConfigReport, 2, ConfigReportPayload().Take(53).ToArray()));
            Assert.Equal(12, report.Com2.Physical);
            Assert.Null(report.ConfiguredCallsign);
            Assert.Equal(0u, report.ConfiguredIcao);

            // The Version property sets the layout length: version 4 gives 38 bytes and version 1
            // gives 4, against 61 for version 10.
            var setup = new SetupMessage { Version = 4, FlightPlanId = "FP42", Com1 = new ComConfig(new byte[7]), Com2 = new ComConfig(new byte[7]), BaroSource = 1 };
            Assert.Equal(38, Sent(setup, Message.Subtype.Setup, 4).Length);
            setup.Version = 1;
            Assert.Equal(4, Sent(setup, Message.Subtype.Setup, 1).Length);
        }

        [Fact]
        public void InvalidatedSetupGoesOutAsFF()
        {
            var setup = new SetupMessage();
            setup.Invalidate();
            // The default version is 10, as the header that Sent checks shows.
            byte[] payload = Sent(setup, Message.Subtype.Setup, 10);
            // all but InitialFlightPlanId, the last field, which Invalidate sets to 0
            Assert.All(payload.Take(payload.Length - 2), b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void StatisticsAreBrowsed()
        {
            // The structs request has no fields after the header.
            Assert.Empty(Sent(new RequestStatsStructsMessage(), Message.Subtype.StatsRequestStructs, 1));
            // The device lists struct names as NUL-terminated strings, which are split here into
            // gps and radio.
            var structs = new GetStatsStructsMessage(FromDevice(Message.Subtype.StatsGetStructs, 1, Encoding.ASCII.GetBytes("gps\0radio\0")));
            Assert.Equal(new[] { "gps", "radio" }, structs.statsStructs);

            // The request's one field byte is the struct index, 1.
            Assert.Equal(new byte[] { 1 }, Sent(new RequestStatsStructMembersMessage(1), Message.Subtype.StatsRequestStructMembers, 1));
            // After struct index 1, each member is a type code followed by its NUL-terminated
            // name: 0x04 for rxCount, 0x01 for rssi[4] and 0x05 for uptime.
            var members = new GetStatsStructMembersMessage(FromDevice(Message.Subtype.StatsGetStructMembers, 1,
                Join(new byte[] { 1, 0x04 }, Encoding.ASCII.GetBytes("rxCount\0\u0001rssi[4]\0\u0005uptime\0"))));
            Assert.Equal(1, members.structIdx);
            Assert.Equal(new[] { "rxCount", "rssi[4]", "uptime" }, members.statsStructMembers.Select(m => m.name));
            // The [4] suffix gives rssi four entries in its type array, one sbyte for each, from
            // type code 0x01.
            Assert.Equal(new[] { typeof(sbyte), typeof(sbyte), typeof(sbyte), typeof(sbyte) }, members.statsStructMembers[1].type);

            Assert.Equal(new byte[] { 1 }, Sent(new RequestStatsStructMemberValueMessage(1), Message.Subtype.StatusRequestStructMemberValue, 1));
            // After struct index 1 the values follow in member order. rxCount comes as 34 12, low
            // byte first, then four signed bytes for rssi, and uptime as the four BitConverter
            // bytes of -7.
            var values = new GetStatsStructMemberValueMessage(FromDevice(Message.Subtype.StatsGetStructMemberValues, 1,
                Join(new byte[] { 1, 0x34, 0x12, 0xFF, 0x80, 0x7F, 0x00 }, BitConverter.GetBytes(-7))));
            // The types come from the members reply. getValues fills each entry's value array
            // through the ref dictionary, which is keyed by member name.
            var stats = members.statsStructMembers.ToDictionary(m => m.name, m => new typedValue { type = m.type });
            values.getValues(ref stats);
            Assert.Equal(new long[] { 0x1234 }, stats["rxCount"].value);
            // FF and 80 read as -1 and -128 because rssi's entries are signed bytes.
            Assert.Equal(new long[] { -1, -128, 127, 0 }, stats["rssi[4]"].value);
            Assert.Equal(new long[] { -7 }, stats["uptime"].value);
        }

        [Fact]
        public void UnknownMemberTypeCodeThrows()
        {
            Message message = FromDevice(Message.Subtype.StatsGetStructMembers, 1, Join(new byte[] { 1, 0x09 }, Encoding.ASCII.GetBytes("x\0")));
            // 0x09 is not a known type code, and KeyNotFoundException is what a dictionary lookup
            // throws for a missing key.
            Assert.Throws<KeyNotFoundException>(() => new GetStatsStructMembersMessage(message));
        }
    }
}
