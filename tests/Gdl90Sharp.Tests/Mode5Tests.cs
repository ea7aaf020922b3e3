/*
 * Checks the Mode 5 messages against exact bytes. Transponder status is parsed from a fixed
 * payload under versions 1 and 2, with and without a GPS time and altitude tail, and again with
 * position and altitude bytes overwritten. Configuration is sent and parsed back through two
 * readers, and bit fields are packed and unpacked both on their own and inside the config payload.
 * Control, GPS and one-way commands are compared byte for byte with what Send produced. KIV
 * passthrough and a Mode5_Test crypto-source reply are read from received payloads.
 */
using System;
using System.Linq;
using System.Text;
using Gdl90;
using Gdl90.Bitfields;
using Gdl90.Mode5;
using Gdl90.Mode5.Test;
using Xunit;
using static Gdl90Sharp.Tests.Wire;
using Message = Gdl90.Message;

namespace Gdl90Sharp.Tests
{
    public class Mode5Tests
    {
        /// <summary>
        /// Status fields follow the leading version byte, which each test case prepends. The
        /// asserts below give the values the parser must read from them.
        /// </summary>
        static readonly byte[] StatusPayload =
        {
            0xD3, 0x1F, 0xA4, 0xFA, 0xA8, 0xE3, 0x8E, 0x20, 0x7B, 0x00, 0x0F, 0x00, 0x12, 0x9A, 0xFB, 0xAA,
            0xA1, 0xB2, 0xC3, 0x23, 0x01, 0x67, 0x45, 0xA6, 0x84, 0xB2,
        };

        [Theory]
        [InlineData(1, false)]
        [InlineData(2, true)]
        public void StatusReadsItsVersionsFieldsAndTheTailWhenPresent(byte version, bool tail)
        {
            // The version is the first payload byte, so the same field bytes are parsed under
            // version 1 and under version 2.
            byte[] payload = Join(new[] { version }, StatusPayload);
            // Only the version 2 case adds the eight tail bytes. First comes a GPS time written
            // high byte first, so 4B 3C 2D 1E reads as 0x4B3C2D1E. The altitude in millimetres
            // follows in BitConverter's machine order.
            if (tail)
                payload = Join(payload, new byte[] { 0x4B, 0x3C, 0x2D, 0x1E }, BitConverter.GetBytes(1524000));
            // The status passes through three layers: Receive builds the frame under the
            // transponder status id, the Mode5 Message wraps it, and Mode5StatusMessage exposes
            // the parsed statusData.
            MODE5_STATUS_DATA status = new Mode5StatusMessage(new Gdl90.Mode5.Message(Receive(Message.Id.Mode5_Transponder_Status, payload))).statusData;

            Assert.True(status.mode5EnableStates.modeESEnabled && status.mode5EnableStates.mode3AEnabled && !status.mode5EnableStates.modeCEnabled);
            Assert.True(status.replied && status.onGround && !status.identActive);
            // Latitude and longitude are compared to four decimal places, the heading below to
            // six.
            Assert.Equal(44.5, status.latitude_dd, 4);
            Assert.Equal(-122.5, status.longitude_dd, 4);
            Assert.True(status.modeCAltitudeValid);
            Assert.Equal(5000, status.modeCAltitude_ft);
            Assert.Equal(123u, status.horizontalVeloctiy_kn);
            Assert.Equal(45, status.groundTrackHeading_deg, 6);
            Assert.Equal(0x1200, status.mode3ACode);
            Assert.Equal(9, status.NACp);
            Assert.Equal(10, status.NIC);
            Assert.Equal(-5, status.hardwareTemp_c);
            Assert.Equal(2, status.controlMode);
            Assert.True(status.ejectActive && status.mode5EnableStates.mode1Enabled && status.mode5EnableStates.mode5L1Enabled);
            Assert.Equal(0xA1B2C3u, status.icaoAddress);
            Assert.Equal(0x0123, status.mode1Code);
            Assert.Equal(0x4567, status.mode2Code);
            Assert.True(status.mode3XBit && status.zeroizeEnabled && status.transponderBISTPassed && status.cryptoBISTPassed && !status.otherXBit);
            Assert.True(status.cautionStatus.cryptoNotInstalled && status.cautionStatus.todStale && !status.cautionStatus.cryptoFail);
            Assert.True(status.m5Replied && status.lethalInterrogation && !status.lethalNonReply);

            // The field bytes are the same in both cases, yet these two flags read true only when
            // the version byte is 2. Without the tail, the GPS time, its valid flag and the
            // altitude keep their defaults of 0 and false.
            Assert.Equal(version >= 2, status.barometerBITFail);
            Assert.Equal(version >= 2, status.bottomAntennaDisconnect);
            Assert.Equal(tail, status.gpsTimeValid);
            Assert.Equal(tail ? 0x4B3C2D1Eu : 0u, status.gpsTime_s);
            Assert.Equal(tail ? 1524000 : 0, status.altitude_mm);

            // South and west: latitude and longitude are read back negative; altitude 0xFFF is not valid, whatever the speed beside it
            Array.Copy(new byte[] { 0xE7, 0x64, 0x97, 0xD6, 0x7B, 0xF4 }, 0, payload, 2, 6);
            Array.Copy(new byte[] { 0xF0, 0xFF }, 0, payload, 10, 2);
            status = new Mode5StatusMessage(new Gdl90.Mode5.Message(Receive(Message.Id.Mode5_Transponder_Status, payload))).statusData;
            Assert.Equal(-34.6037, status.latitude_dd, 4);
            Assert.Equal(-58.3816, status.longitude_dd, 4);
            Assert.False(status.modeCAltitudeValid);
            Assert.Equal(123u, status.horizontalVeloctiy_kn);
        }

        [Fact]
        public void ConfigParsesBackToWhatWasBuiltAndTransponderConfigReadsTheSame()
        {
            var sent = new Mode5ConfigMessage();
            // The assignments below reach the message only because c is the same object as
            // sent.configData; a copy would leave the sent message at its defaults.
            MODE5_CONFIG_DATA c = sent.configData;
            c.icaoAddress = 0xA1B2C3;
            c.sil = 2;
            c.sda = 1;
            c.baroAltSourceExternal = true;
            c.maxAircraftSpeed = 5;
            c.uatInCapability = true;
            c.aircraftLengthWidth = 7;
            c.testMode = 1;
            c.gpsLatOffset = 3;
            c.gpsLonOffset = 0x12;
            c.aircraftRegistration = "N12345";
            c.stallSpeed_kn = 60;
            c.emitterType = 1;
            c.defaultMode5EnableStates.modeESEnabled = true;
            c.defaultMode5EnableStates.modeCEnabled = true;
            c.defaultMode5EnableStates.mode2Enabled = true;
            c.defaultMode5EnableStates.mode5L2Enabled = true;
            c.defaultMode3Code = 0x1200;
            c.txAttenValue = 0x0304;
            c.defaultPINCode = 0x1122;
            c.defaultNationalOriginCode = 0x3344;
            c.defaultControlMode = 3;
            c.defaultOtherXBit = true;
            c.defaultMode1Code = 0x0123;
            c.defaultMode2Code = 0x4567;
            c.mode5L2BEmitterCode = 9;
            c.mode5L2BUncompensatedLatency = 8;
            c.link16JTIDSUnitNumber = 0x7766;
            c.unitReferenceNumber = 0x554433;

            // Send gives back the message the other end received. It is kept so that both
            // Mode5ConfigMessage and TransponderConfigMessage can be built from the same frame.
            Message received = Send(sent);
            var back = new Mode5ConfigMessage(new Gdl90.Mode5.Message(received));
            MODE5_CONFIG_DATA b = back.configData;
            // Version is never set, so 2 is the config message's own default.
            Assert.Equal(2, back.Version);
            // The six-character registration comes back padded with two spaces to eight
            // characters. es1090InCapability is never set and comes back false.
            Assert.Equal(new object[] { 0xA1B2C3u, (byte)2, (byte)1, true, (byte)5, true, false, (byte)7, (byte)1, (byte)3, (byte)0x12, "N12345  ", (ushort)60, (byte)1 },
                new object[] { b.icaoAddress, b.sil, b.sda, b.baroAltSourceExternal, b.maxAircraftSpeed, b.uatInCapability, b.es1090InCapability, b.aircraftLengthWidth, b.testMode, b.gpsLatOffset, b.gpsLonOffset, b.aircraftRegistration, b.stallSpeed_kn, b.emitterType });
            Assert.Equal(c.defaultMode5EnableStates, b.defaultMode5EnableStates);
            // defaultMode3XBit is not set and comes back false, next to defaultOtherXBit, which
            // was set true.
            Assert.Equal(new object[] { (ushort)0x1200, (ushort)0x0304, (ushort)0x1122, (ushort)0x3344, (byte)3, false, true, (ushort)0x0123, (ushort)0x4567 },
                new object[] { b.defaultMode3Code, b.txAttenValue, b.defaultPINCode, b.defaultNationalOriginCode, b.defaultControlMode, b.defaultMode3XBit, b.defaultOtherXBit, b.defaultMode1Code, b.defaultMode2Code });
            // The unit reference number is a 24-bit value, 0x554433, read back as a uint.
            Assert.Equal(new object[] { (byte)9, (byte)8, (ushort)0x7766, 0x554433u },
                new object[] { b.mode5L2BEmitterCode, b.mode5L2BUncompensatedLatency, b.link16JTIDSUnitNumber, b.unitReferenceNumber });

            // TransponderConfigMessage takes the received message directly rather than a Mode5
            // wrapper, and must read the same test mode, size and GPS offset values.
            var transponder = new TransponderConfigMessage(received);
            Assert.Equal(1, transponder.TestMode);
            Assert.Equal(7, transponder.AircraftLengthWidth);
            Assert.Equal(0x12, transponder.GpsLonOffset);
        }

        [Fact]
        public void BitFieldsPackAndUnpackThroughTheConfigMessage()
        {
            // 0x40000081 sets bits 0, 7 and 30: 0x81 covers bits 0 and 7, and 0x40000000 is bit
            // 30. The three flags asserted true sit on those bits, SILValid sits on a clear one,
            // and packing gives back the same number.
            var flags = BitFieldExtensions.CreateBitField<MODE5_CONFIG_DATA.ValidityFlagStruct>(0x40000081);
            Assert.True(flags.ICAOAddresValid && flags.aircraftLengthWidthValid && flags.unitReferenceNumber);
            Assert.False(flags.SILValid);
            Assert.Equal(0x40000081u, flags.ToUInt32());
            // The binary string has 32 digits, bit 31 first. The 1 in second place is bit 30, and
            // the closing 10000001 covers bits 7 down to 0.
            Assert.Equal("01000000000000000000000010000001", flags.ToBinaryString());

            var config = new Mode5ConfigMessage();
            config.configData.aircraftRegistration = "";
            config.configData.validityFlags = flags;
            byte[] payload = Send(config).Payload;
            // The validity flags sit at payload offset 21 as a uint in BitConverter order;
            // unpacking them must give a struct equal to the one that was set.
            var back = BitFieldExtensions.CreateBitField<MODE5_CONFIG_DATA.ValidityFlagStruct>(BitConverter.ToUInt32(payload, 21));
            Assert.Equal(flags, back);

            // A caller's own bit field, with an enum property
            var field = BitFieldExtensions.CreateBitField<EnumBitField>(0b110);
            Assert.Equal(EnumBitField.Mode.On, field.mode);
            Assert.True(field.valid);
            Assert.Equal(0b110u, field.ToUInt32());
        }

        /// <summary>
        /// The struct declares an eight-bit width. Each property's BitFieldInfo gives its starting
        /// bit and bit count, so mode takes bits 0 and 1 and valid takes bit 2.
        /// </summary>
        [BitFieldNumberOfBits(8)]
        struct EnumBitField : IBitField
        {
            public enum Mode : byte { Off, Standby, On }
            [BitFieldInfo(0, 2)]
            public Mode mode { get; set; }
            [BitFieldInfo(2, 1)]
            public bool valid { get; set; }
        }

        [Fact]
        public void CommandsAreBuilt()
        {
            // controlData is given a fresh MODE5_CONTROL_DATA before d aliases it, and the fields
            // set through d are the ones the expected bytes encode.
            var control = new Mode5ControlMessage { controlData = new MODE5_CONTROL_DATA() };
            MODE5_CONTROL_DATA d = control.controlData;
            d.mode5EnableStates.modeESEnabled = true;
            d.mode5EnableStates.mode3AEnabled = true;
            d.identActive = true;
            d.baroAltitude_mm = 1524000;
            d.mode3Code = 0x1200;
            d.flightID = Encoding.ASCII.GetBytes("TEST1234");
            d.controlMode = 1;
            d.ejectRequested = true;
            d.mode5EnableStates.mode5L2Enabled = true;
            d.icaoOverride = 0xA1B2C3;
            d.mode1Code = 0x0123;
            d.mode2Code = 0x4567;
            d.mode3XBITEnabled = true;
            d.bottomAntennaDisabled = true;
            // The expected control payload is nine bytes, then the flight ID's eight ASCII
            // characters, then nine more bytes.
            Message sent = Send(control);
            Assert.Equal(Message.Id.Mode5_Transponder_Control, sent.MessageId);
            Assert.Equal(Join(new byte[] { 1, 0x98, 0x20, 0x41, 0x17, 0x00, 0x00, 0x12, 0x00 }, Encoding.ASCII.GetBytes("TEST1234"),
                new byte[] { 0x61, 0xA1, 0xB2, 0xC3, 0x23, 0x01, 0x67, 0x45, 0x82 }), sent.Payload);

            // Latitude and longitude go out as degrees times 10^7 in four bytes: 44.5 gives
            // 445000000 and -122.25 gives -1222500000.
            var gps = new GPSDataMessage { gpsData = new GPS_DATA { latitude_dd = 44.5, longitude_dd = -122.25, altitude_mm = 1524000, VFOM_cm = 300, verticalVelocity_cmps = -2, gpsFixType = 3, integrityFaultActive = true, numSatellitesInSolution = 9 } };
            sent = Send(gps);
            Assert.Equal(Message.Id.GPS_Data, sent.MessageId);
            // Byte 0 is the version, 2. Bytes 1 to 4 hold the time, which is checked separately
            // because it depends on the clock.
            Assert.Equal(2, sent.Payload[0]);
            // The time is the whole seconds elapsed since the GPS epoch, read as a uint. The
            // window allows five seconds between building the payload and computing the bound.
            Assert.InRange(BitConverter.ToUInt32(sent.Payload, 1), (DateTime.UtcNow - new DateTime(1980, 1, 6)).TotalSeconds - 5, (DateTime.UtcNow - new DateTime(1980, 1, 6)).TotalSeconds);
            // After the time come latitude, longitude and altitude in BitConverter order, then 12
            // zero bytes. Next are VFOM 300 as 2C 01, low byte first, and the vertical velocity -2
            // as FE FF, then 8 zero bytes. Three closing bytes start with fix type 3 and end with
            // 9 satellites.
            Assert.Equal(Join(BitConverter.GetBytes(445000000), BitConverter.GetBytes(-1222500000), BitConverter.GetBytes(1524000), new byte[12],
                new byte[] { 0x2C, 0x01, 0, 0, 0, 0, 0xFE, 0xFF }, new byte[8], new byte[] { 3, 2, 9 }), sent.Payload.Skip(5));
        }

        public static TheoryData<Message, Message.Id, byte[]> OneWayCommands()
        {
            // Each row pairs a command with the message id Send must give it and its exact
            // payload. SetTOD has version 1, useGPSTime 1, then the timestamp 0x01020304 high byte
            // first, and the request ends with 0x2F for the status id. The Mode5_Test rows start
            // with a subtype byte between 0 and 5, as the GET_CRYPTO_MODE reply read below starts
            // with 2.
            return new TheoryData<Message, Message.Id, byte[]>
            {
                { new SetTODMessage { useGPSTime = true, timeStamp = 0x01020304 }, Message.Id.Mode5_Set_TOD, new byte[] { 1, 1, 1, 2, 3, 4 } },
                { new StartIBITMessage(), Message.Id.Mode5_Initiate_BIT, new byte[] { 1 } },
                { new Gdl90.Mode5.RequestMessage { requestedMsgID = Message.Id.Mode5_Transponder_Status }, Message.Id.TransponderMessageRequest, new byte[] { 2, 0x2F } },
                { new Mode5KIVMessage { buffer = new byte[] { 9, 8, 7 } }, Message.Id.Mode5_KIV_Emulator_Passthru, new byte[] { 1, 9, 8, 7 } },
                { new RRDOverride { rrdValue = 0x0102, rrdOverrideEnabled = true }, Message.Id.Mode5_Test, new byte[] { 0, 1, 2, 1, 1 } },
                { new SetCryptoSource { internalCryptoEnabled = true, internalCryptoCVIMode = true }, Message.Id.Mode5_Test, new byte[] { 1, 1, 3 } },
                { new IRPDisables { irpDisabled = true, replyRepeatProtectionDisable = true }, Message.Id.Mode5_Test, new byte[] { 3, 1, 1, 0, 1 } },
                { new TestModes { splitMode = true }, Message.Id.Mode5_Test, new byte[] { 4, 1, 1 } },
                { new DiversityOverrideUnlimited { DiversityOverrideUnlimitedEnabled = true }, Message.Id.Mode5_Test, new byte[] { 5, 1, 1 } },
            };
        }

        [Theory]
        [MemberData(nameof(OneWayCommands))]
        public void OneWayCommandsAreBuilt(Message message, Message.Id id, byte[] payload)
        {
            // Send returns the message as received, and both its id and its payload must match the
            // row.
            Message sent = Send(message);
            Assert.Equal(id, sent.MessageId);
            Assert.Equal(payload, sent.Payload);
        }

        [Fact]
        public void KIVPassthroughIsRead()
        {
            // Receive takes the payload bytes as params; the leading 1 is not part of the buffer.
            var kiv = new Mode5KIVMessage(new Gdl90.Mode5.Message(Receive(Message.Id.Mode5_KIV_Emulator_Passthru, 1, 9, 8, 7)));
            Assert.Equal(new byte[] { 9, 8, 7 }, kiv.buffer);
            // Payload writes the leading 1 back in front of the buffer, so reading and rebuilding
            // give the same four bytes.
            Assert.Equal(new byte[] { 1, 9, 8, 7 }, kiv.Payload);
        }

        [Fact]
        public void GetCryptoSourceIsRead()
        {
            // The Mode5_Test payload starts with subtype 2, GET_CRYPTO_MODE. TestMessage reads it,
            // and GetCryptoSource is then built from that TestMessage.
            var test = new TestMessage(Receive(Message.Id.Mode5_Test, 2, 1, 0x02));
            Assert.Equal(TestMessage.SubType.GET_CRYPTO_MODE, test.MessageSubtype);
            var source = new GetCryptoSource(test);
            // The closing byte 0x02 leaves internalCryptoEnabled false and sets
            // internalCryptoCVIAuto.
            Assert.False(source.internalCryptoEnabled);
            Assert.True(source.internalCryptoCVIAuto);
        }
    }
}
