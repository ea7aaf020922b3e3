/*
 * Checks that standard and vendor messages decode from, and encode to, hand-built byte payloads,
 * and that the converters scale raw fields to units. Payloads are assembled with Join and
 * BitConverter, which is little-endian on the usual platforms, and passed to the Wire helpers
 * Receive and Send. Each assertion fixes a field's position, byte order and scale, and the
 * comments trace the asserted values from the raw bytes.
 */
using System;
using System.Linq;
using System.Text;
using Gdl90;
using Gdl90.Converters;
using Xunit;
using static Gdl90Sharp.Tests.Wire;

namespace Gdl90Sharp.Tests
{
    public class StandardMessageTests
    {
        /// <summary>
        /// One 12-byte device id block: the major version, the bytes 2, 3 and 4, then the 8-byte
        /// serial number. With major 7 the block prints as v7.2.3, so the fourth byte does not
        /// appear in the string.
        /// </summary>
        static byte[] DeviceIdBytes(byte major, ulong serial)
        {
            return Join(new byte[] { major, 2, 3, 4 }, BitConverter.GetBytes(serial));
        }

        [Fact]
        public void StandardReportsDecodeAndConvertToUnits()
        {
            // The traffic report example of the GDL 90 specification
            var traffic = new TrafficReportMessage(Receive(Message.Id.TrafficReport,
                0x00, 0xAB, 0x45, 0x49, 0x1F, 0xEF, 0x15, 0xA8, 0x89, 0x78, 0x0F, 0x09, 0xA9, 0x07, 0xB0, 0x01, 0x20, 0x01,
                0x4E, 0x38, 0x32, 0x35, 0x56, 0x20, 0x20, 0x20, 0x00));
            // After the leading status byte come the address AB 45 49, then latitude 1F EF 15 and
            // longitude A8 89 78 as signed 24-bit values.
            Assert.Equal(0xAB4549u, traffic.Address);
            Assert.Equal("N825V   ", traffic.Callsign);
            // The byte A9 splits into NIC 10 (0xA) and NACp 9.
            Assert.Equal(10, traffic.NIC);
            Assert.Equal(9, traffic.NACp);
            // The misc nibble 9 has its airborne bit set, so OnGround is false.
            Assert.False(traffic.OnGround);
            var ownship = new OwnshipConverter(traffic);
            // 0x1FEF15 = 2092821, times 180/2^23, gives 44.90708 degrees. 0xA88978 as signed 24
            // bits is -5733000, giving -122.99488.
            Assert.Equal(44.90708, ownship.Latitude.Value, 4);
            Assert.Equal(-122.99488, ownship.Longitude.Value, 4);
            // The altitude is the 12 bits 0x0F0 = 240 from 0F 09; 240 times 25, minus 1000, gives
            // 5000 ft.
            Assert.Equal(5000, ownship.BaroAltitude.Value.Feet, 6);
            // The bytes 07 B0 01 hold horizontal velocity 0x07B = 123 knots and vertical velocity
            // 1, times 64 ft/min. Track 0x20 = 32, times 360/256, gives 45 degrees.
            Assert.Equal(123, ownship.HorizontalVelocity.Value.Knots, 6);
            Assert.Equal(45, ownship.Heading.Value.Degrees, 6);
            Assert.Equal(64, ownship.VerticalVelocity.Value.FeetPerMinute, 6);

            var geo = new OwnshipGeoAltitudeMessage(Receive(Message.Id.OwnshipGeoAltitude, 0xFF, 0x38, 0x80, 0x32));
            Assert.True(geo.VerticalWarning);
            var geoAltitude = new OwnshipGeoAltitudeConverter(geo);
            // 0xFF38 as signed 16 bits is -200, and times 5 ft gives -1000. In 0x8032 the top bit
            // is the vertical warning and the low 15 bits, 0x32, are the figure of merit.
            Assert.Equal(-1000, geoAltitude.GnssAltitude.Feet, 6);
            Assert.Equal(1, geoAltitude.GVA);

            // time of reception least significant byte first
            var uat = new RawUatMessage(Receive(Message.Id.UatRawBasic, 0x56, 0x34, 0x12, 0xAA, 0xBB));
            Assert.Equal(0x123456u, uat.Tor);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, uat.UatData);
            // The same 3-byte time of reception, least significant byte first: 01 00 00 is 1, and
            // the remaining byte is the data.
            var es = new Es1090Message(Receive(Message.Id.Es1090Long, 0x01, 0x00, 0x00, 0x8D));
            Assert.Equal(1u, es.Tor);
            Assert.Equal(new byte[] { 0x8D }, es.Es1090Data);
        }

        [Fact]
        public void OwnshipConverterLeavesOutWhatTheReportMarksNotAvailable()
        {
            // no position, altitude 0xFFF, horizontal velocity 0xFFF, vertical velocity 0x800
            var report = new OwnshipReportMessage(Receive(Message.Id.OwnshipReport,
                0x00, 0x12, 0x34, 0x56, 0, 0, 0, 0, 0, 0, 0xFF, 0xF1, 0x00, 0xFF, 0xF8, 0x00, 0x00, 0x01,
                0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x00));
            // The misc nibble 1 leaves the airborne bit clear, so the report says on ground.
            Assert.True(report.OnGround);
            var ownship = new OwnshipConverter(report);
            // Latitude, longitude and NIC all zero mean no position, so Latitude is null rather
            // than 0.
            Assert.Null(ownship.Latitude);
            Assert.Null(ownship.BaroAltitude);
            Assert.Null(ownship.HorizontalVelocity);
            Assert.Null(ownship.VerticalVelocity);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void IdentificationReadsEachProtocolVersion(byte version)
        {
            // Version 1 layout: the version byte, then one 12-byte block per device id.
            byte[] payload = Join(new[] { version }, DeviceIdBytes(1, 1001), DeviceIdBytes(7, 2002));
            if (version >= 2)
                payload = Join(payload, new byte[] { 0x11 }, BitConverter.GetBytes(0xCAFEu), new byte[] { 0x22 }, BitConverter.GetBytes(0xBEEFu));
            if (version >= 3)
                payload = Join(payload, Encoding.ASCII.GetBytes("PN-0001-A000001PN-0002-B000002"));

            Message received = Receive(Message.Id.Identification, payload);
            // from the message, and from its bytes with the CRC
            foreach (var identification in new[] { new IdentificationMessage(received), new IdentificationMessage(received.ToArray(), true) })
            {
                Assert.Equal(version, identification.ProtocolVersion);
                Assert.Equal(new ulong[] { 1001, 2002 }, identification.DeviceIds.Select(d => d.SerialNumber));
                Assert.Equal("v7.2.3", identification.DeviceIds[1].ToString());
                // Fields a version lacks keep their defaults: CRC 0 before version 2, and part
                // number null before version 3.
                Assert.Equal(version >= 2 ? 0xBEEFu : 0u, identification.DeviceIds[1].imageCRC);
                Assert.Equal(version >= 3 ? "PN-0002-B000002" : null, identification.DeviceIds[1].partNumber);
            }
        }

        [Fact]
        public void IdentifiationLeavesNoDeviceIdsForAnEmptyOrShortPayload()
        {
            Assert.Empty(new IdentifiationMessage(Receive(Message.Id.Identification)).DeviceIds);
            // Version 3 followed by only five bytes is shorter than one device id block, so the
            // version is read but no id is.
            var shortMessage = new IdentifiationMessage(Receive(Message.Id.Identification, 3, 1, 2, 3, 4, 5));
            Assert.Equal(3, shortMessage.ProtocolVersion);
            Assert.Empty(shortMessage.DeviceIds);

            // Two complete blocks after version 1 yield exactly two ids.
            var full = new IdentifiationMessage(Receive(Message.Id.Identification, Join(new byte[] { 1 }, DeviceIdBytes(1, 5), DeviceIdBytes(1, 6))));
            Assert.Equal(new ulong[] { 5, 6 }, full.DeviceIds.Select(d => d.SerialNumber));
        }

        [Fact]
        public void SensorAndTransponderReportsDecode()
        {
            // Fix type 3 and 9 satellites, then the UTC time, then latitude and longitude in 1e-7
            // degrees: 447070000 gives 44.707.
            var fix = Join(new byte[] { 3, 9 }, BitConverter.GetBytes(1000u), BitConverter.GetBytes(447070000), BitConverter.GetBytes(-1229948800),
                BitConverter.GetBytes(2000), BitConverter.GetBytes(-1000), BitConverter.GetBytes(500), BitConverter.GetBytes(1524000),
                BitConverter.GetBytes(3000u), BitConverter.GetBytes(4000u), BitConverter.GetBytes(100u));
            var gps = new ExtGpsMessage(Receive(Message.Id.ExtGps, fix));
            Assert.Equal(9, gps.NumSats);
            Assert.Equal(1000u, gps.GpsUtcTime);
            var converted = new ExtGpsConverter(gps);
            Assert.Equal(44.707, converted.Latitude.Value, 6);
            Assert.Equal(-122.99488, converted.Longitude.Value, 6);
            // -1000 thousandths gives -1.0 m/s. Further on, 1524000 mm is 1524 m, that is 5000 ft,
            // and 4000 mm gives a vertical accuracy of 4.0 m.
            Assert.Equal(-1.0, converted.EastVelocity.Value.MetersPerSecond, 6);
            Assert.Equal(5000, converted.GeoAltitude.Value.Feet, 6);
            Assert.Equal(4.0, converted.VerticalAccuracy.Value.Meters, 6);
            fix[0] = 2;     // no 3D fix: nothing converted
            Assert.Null(new ExtGpsConverter(new ExtGpsMessage(Receive(Message.Id.ExtGps, fix))).Latitude);

            // roll of 30 degrees: W = cos 15, Y = sin 15
            byte[] ahrsPayload = Join(new byte[] { (byte)SensorMessage.Type.AHRS },
                new[] { (float)Math.Cos(Math.PI / 12), 0f, (float)Math.Sin(Math.PI / 12), 0f }.SelectMany(BitConverter.GetBytes),
                new[] { 0, 0, 1000, 0, 0, 2500, 10, 20, 30, 1500, 0, -500 }.SelectMany(BitConverter.GetBytes));
            // The quaternion W, X, Y, Z is followed by four int triples in thousandths:
            // acceleration (1000 is 1 g, 9.81 m/s²), rate (2500 is 2.5 deg/s), magnetometer (30 is
            // 0.03) and attitude offset (-500 is -0.5 degrees).
            Message received = Receive(Message.Id.Sensor, ahrsPayload);
            Assert.Equal(SensorMessage.Type.AHRS, new SensorMessage(received).SensorType);
            var ahrs = new AhrsSensorConverter(new AhrsSensorMessage(received));
            Assert.Equal(30, ahrs.Attitude[0].Degrees, 4);
            Assert.Equal(0, ahrs.Attitude[1].Degrees, 4);
            Assert.Equal(9.81, ahrs.Acceleration[2].MetersPerSecondSquared, 6);
            Assert.Equal(2.5, ahrs.Rate[2].DegreesPerSecond, 6);
            Assert.Equal(0.03, ahrs.Mag[2], 6);
            Assert.Equal(-0.5, ahrs.AttitudeOffset[2].Degrees, 6);

            var baro = new BaroSensorConverter(new BaroSensorMessage(Receive(Message.Id.Sensor, Join(new byte[] { 1 },
                BitConverter.GetBytes(101325u), BitConverter.GetBytes(-30480), BitConverter.GetBytes((short)2150)))));
            // 101325 Pa is 1013.25 mbar, -30480 mm is -30.48 m, that is -100 ft, and 2150
            // hundredths is 21.5 °C, that is 70.7 °F.
            Assert.Equal(1013.25, baro.Pressure.Millibar, 6);
            Assert.Equal(-100, baro.PressureAltitude.Feet, 6);
            Assert.Equal(70.7, baro.Temperature.Fahrenheit, 6);

            // Type 2, then level 0x012C = 300 least significant byte first, then state 2 (Alarm)
            // and status 1 (Bad).
            var co = new CoSensorMessage(Receive(Message.Id.Sensor, 2, 0x2C, 0x01, 2, 1));
            Assert.Equal(300, co.CoLevel);
            Assert.Equal(CoSensorMessage.State.Alarm, co.CoSensorState);
            Assert.Equal(CoSensorMessage.Status.Bad, co.CoSensorStatus);

            var device = new DeviceSensorMessage(Receive(Message.Id.Sensor, Join(new byte[] { 3 },
                BitConverter.GetBytes((ushort)3700), BitConverter.GetBytes((short)-5), new byte[] { 80, 2, 1 },
                BitConverter.GetBytes(123456u), BitConverter.GetBytes(654321u))));
            // Battery voltage and temperature are 16-bit values, followed by three single bytes
            // and two 32-bit counters; the second counter is UdpTxCount.
            Assert.Equal(3700, device.BatteryVoltage);
            Assert.Equal(-5, device.DeviceTemp);
            Assert.True(device.BattCharging);
            Assert.Equal(654321u, device.UdpTxCount);

            var config = new TransponderConfigMessage(Receive(Message.Id.Mode5_Transponder_Config, Join(
                new byte[] { 2, 0xA1, 0xB2, 0xC3, 0b10_01_1_101, 0b01_1_0_0111, 0b011_10010 }, Encoding.ASCII.GetBytes("N12345  "),
                new byte[] { 0x0E, 0x0C, 1, 0b1010_0011, 0x00, 0x12 })));
            // The ICAO address A1 B2 C3 is read most significant byte first.
            Assert.Equal(0xA1B2C3u, config.ICAO);
            // 0b10_01_1_101 packs SIL 2, SDA 1, baro source 1 and maximum speed 5, high bits
            // first.
            Assert.Equal(2, config.SIL);
            Assert.Equal(1, config.SDA);
            Assert.Equal(1, config.BaroSource);
            Assert.Equal(5, config.MaxAircraftSpeed);
            // 0b01_1_0_0111 gives test mode 1, the UAT capability bit and length/width code 7.
            Assert.Equal(1, config.TestMode);
            Assert.True(config.UatCapability);
            Assert.Equal(7, config.AircraftLengthWidth);
            // 0b011_10010 splits into GPS latitude offset 3 and longitude offset 0x12.
            Assert.Equal(3, config.GpsLatOffset);
            Assert.Equal(0x12, config.GpsLonOffset);
            Assert.Equal("N12345  ", config.AircraftRegistration);
            // 0E 0C is 0x0C0E = 3086, least significant byte first; the last two bytes, 00 12,
            // likewise give squawk 0x1200.
            Assert.Equal(3086, config.StallSpeed_cmps);
            Assert.Equal(3, config.BaudRate);
            Assert.True(config.Es1090Enabled && config.ModeCEnabled && !config.ModeSEnabled && !config.ModeAEnabled);
            Assert.Equal(0x1200, config.DefaultSquawk);

            var status = new TransponderStatusMessage(Receive(Message.Id.Mode5_Transponder_Status, 1, 0b1100_1000, 0, 10, 0, 20, 1, 0));
            Assert.True(status.ModeESEnStatus && status.ModeSEnStatus && status.IdentEnStatus && !status.ModeCEnStatus);
            // The rates are 16 bits, most significant byte first: 00 0A is 10, 00 14 is 20, and 01
            // 00 is 256.
            Assert.Equal(new[] { 10, 20, 256 }, new int[] { status.ModeAIntRate, status.ModeCIntRate, status.ModeSIntRate });
        }

        [Fact]
        public void RequestsAndIntentsAreBuilt()
        {
            Message request = Send(new RequestMessage(Message.Id.Mode5_Transponder_Status));
            Assert.Equal(Message.Id.TransponderMessageRequest, request.MessageId);
            Assert.Equal(new byte[] { 2, 0x2F }, request.Payload);

            var intent = new SelectedVerticalIntentMessage
            {
                mcpFcuSelectedAltStatus = true, mcpFcuSelectedAlt = 10000, fmsSelectedAlt = 0x0102,
                baroPressureSettingStatus = true, baroPressureSetting = 2132,
                mcpFcuModeBitsStatus = true, mcpFcuAltHoldMode = 1,
                targetAltBitsStatus = true, targetAltBits = SelectedVerticalIntentMessage.TargetAltitudeType.FMS,
            };
            Message sent = Send(intent);
            Assert.Equal(Message.Id.SelectedVerticalIntent, sent.MessageId);
            // After the leading 1, the altitudes and baro setting are written most significant
            // byte first: 10000 as 27 10, 0x0102 as 01 02 and 2132 as 08 54.
            Assert.Equal(new byte[] { 1, 0xA0, 0x27, 0x10, 0x01, 0x02, 0x08, 0x54, 0xAE }, sent.Payload);

            var track = new TrackTurnHeadingSpeedMessage { rollAngleStatus = true, rollAngle = -2, machStatus = true, mach = 0x0304, inertialVertVelStatus = true, inertialVertVel = 5 };
            sent = Send(track);
            Assert.Equal(Message.Id.TrackTurnHeadingSpeed, sent.MessageId);
            // Roll angle -2 is written as FF FE in two's complement. Twelve zero bytes cover
            // fields not set here, then come mach 03 04 and vertical velocity 5.
            Assert.Equal(Join(new byte[] { 1, 0x81, 0x40, 0xFF, 0xFE }, new byte[12], new byte[] { 0x03, 0x04, 0, 0, 0, 5 }), sent.Payload);

            sent = Send(new RawUatMessage(Message.Id.UplinkRaw, 0x123456, new byte[] { 0xAA }));
            // Time of reception 0x123456 is written least significant byte first, ahead of the
            // data.
            Assert.Equal(new byte[] { 0x56, 0x34, 0x12, 0xAA }, sent.Payload);
            sent = Send(new Es1090Message(Message.Id.Es1090Basic, 0x000102, new byte[] { 0x8D, 0x01 }));
            Assert.Equal(Message.Id.Es1090Basic, sent.MessageId);
            // 0x000102 becomes 02 01 00 in the same byte order.
            Assert.Equal(new byte[] { 0x02, 0x01, 0x00, 0x8D, 0x01 }, sent.Payload);
        }

        [Fact]
        public void RawMessagesRefuseAnIdOfAnotherKind()
        {
            // Each raw message type accepts only its own family of ids and throws
            // ArgumentException for the other's.
            Assert.Throws<ArgumentException>(() => new RawUatMessage(Message.Id.Es1090Basic));
            Assert.Throws<ArgumentException>(() => new Es1090Message(Message.Id.UatRawLong));
        }
    }
}
