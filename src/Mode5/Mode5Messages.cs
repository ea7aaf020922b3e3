/*
 * Builds and parses Mode 5 transponder messages whose payload is a version byte followed by a
 * message-specific body. The Message base splits Payload into Version and mode5Payload, and the
 * derived classes override mode5Payload: the control message encodes a MODE5_CONTROL_DATA into
 * bytes, the status message decodes bytes into a MODE5_STATUS_DATA, and the pass-through message
 * keeps raw bytes unchanged. Because Payload's setter stores Version before mode5Payload, the
 * status decoder can branch on the received version. The data classes are plain field holders, and
 * MODE5_CONFIG_DATA adds a 32-bit validity flag structure described by bit-field attributes.
 */
using Gdl90.Bitfields;
using System;
using System.Collections.Generic;

namespace Gdl90.Mode5
{
    public class Message : Gdl90.Message
    {
        /// <summary>
        /// The version field shall indicate the version number of the Mode 5 message set to which the message conforms.
        /// The initial version shall be defined as sero (0).
        /// </summary>
        public byte Version
        {
            get;
            set;
        }

        /// <summary>
        /// The body after the version byte; derived classes override it with their own layout, and
        /// this default just stores the array.
        /// </summary>
        public virtual byte[] mode5Payload
        {
            get;
            set;
        }

        public Message()
        {
        }

        /// <summary>
        /// Rebuilds from the other message's ToArray() bytes, so a generic received message can be
        /// reinterpreted as a Mode 5 type.
        /// </summary>
        public Message(Gdl90.Message message)
            : base(message.ToArray())
        {
        }

        /// <summary>
        /// The getter prepends Version to mode5Payload, so an empty body gives a one-byte payload.
        /// In the setter the order matters: Version is stored first so an overriding mode5Payload
        /// setter, such as the status decoder, sees the version of the data it decodes.
        /// </summary>
        public override byte[] Payload
        {
            get
            {
                List<byte> payload = new List<byte>();
                payload.Add(Version);

                payload.AddRange(mode5Payload);

                return payload.ToArray();
            }
            set
            {
                Version = value[0];
                mode5Payload = value.SubArray(1, value.Length - 1);
            }
        }
    }

    /// <summary>
    /// Values the control message serializes; the constructor creates mode5EnableStates so the
    /// encoder can read its flags.
    /// </summary>
    public class MODE5_CONTROL_DATA
    {
        public MODE5_ENABLE_STATES mode5EnableStates;
        public byte controlMode;
        public bool ejectRequested;
        public bool emergencyBitEnabled;
        public ushort mode1Code;
        public ushort mode2Code;
        public ushort mode3Code;
        public byte emergencyState;
        public bool mode3XBITEnabled;
        public bool otherXBITEnabled;
        public bool zeroizeRequested;
        public bool refuelHoldEnabled;
        public bool onGround;
        public bool identActive;
        public bool flightLineTestEnabled;
        public bool topAntennaDisabled;
        public bool bottomAntennaDisabled;
        /// <summary>
        /// Eight ASCII spaces by default; the control message copies this array verbatim from body
        /// byte 8, so its length decides where every later field lands.
        /// </summary>
        public byte[] flightID = new byte[] { 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20 };
        /// <summary>
        /// Sent as four bytes, least significant first: 1000 mm becomes E8 03 00 00.
        /// </summary>
        public int baroAltitude_mm;
        /// <summary>
        /// Only the low 24 bits are sent, most significant first.
        /// </summary>
        public uint icaoOverride;

        public MODE5_CONTROL_DATA()
        {
            mode5EnableStates = new MODE5_ENABLE_STATES();
        }
    }

    /// <summary>
    /// Filled by Mode5StatusMessage's decoder; fields it does not reach keep their earlier values,
    /// and both validity flags start false.
    /// </summary>
    public class MODE5_STATUS_DATA
    {
        public MODE5_ENABLE_STATES mode5EnableStates;
        public bool replied;
        public bool m5Replied;
        public bool lethalNonReply;
        public bool lethalInterrogation;
        public byte controlMode;
        public uint icaoAddress;
        public bool functionalModeSFault;
        public bool deviceModeSFault;
        public bool refuelHoldEnabled;
        public bool zeroizeEnabled;
        public bool identActive;
        public bool ejectActive;
        public bool onGround;
        public bool mode3XBit;
        public bool otherXBit;
        public bool flightLineTestEnabled;
        public bool emergencyBit;
        public double latitude_dd;
        public double longitude_dd;
        public int modeCAltitude_ft;
        public bool modeCAltitudeValid = false;
        public uint horizontalVeloctiy_kn;
        public double groundTrackHeading_deg;
        public MODE5_CAUTION_STATUS cautionStatus;
        public ushort mode1Code;
        public ushort mode2Code;
        public ushort mode3ACode;
        public byte NIC;
        public byte NACp;
        public sbyte hardwareTemp_c;
        public uint gpsTime_s;
        public bool gpsTimeValid = false;
        public bool cryptoBISTPassed;
        public bool transponderBISTPassed;
        public bool barometerBITFail;
        public bool gnssBITFail;
        public bool topAntennaDisconnect;
        public bool bottomAntennaDisconnect;
        public int altitude_mm;
    }

    public class MODE5_CONFIG_DATA
    {
        /// <summary>
        /// Each property's BitFieldInfo first argument runs 0 through 30 in declaration order with
        /// second argument 1, and no property is declared at 31.
        /// </summary>
        [BitFieldNumberOfBits(32)]
        public struct ValidityFlagStruct : IBitField
        {
            [BitFieldInfo(0, 1)]
            public bool ICAOAddresValid { get; set; }
            [BitFieldInfo(1, 1)]
            public bool SILValid { get; set; }
            [BitFieldInfo(2, 1)]
            public bool SDAValid { get; set; }
            [BitFieldInfo(3, 1)]
            public bool baroAltSourceValid { get; set; }
            [BitFieldInfo(4, 1)]
            public bool maxAircraftSpeedValid { get; set; }
            [BitFieldInfo(5, 1)]
            public bool testModeValid { get; set; }
            [BitFieldInfo(6, 1)]
            public bool ADSBInCapabilityValid { get; set; }
            [BitFieldInfo(7, 1)]
            public bool aircraftLengthWidthValid { get; set; }
            [BitFieldInfo(8, 1)]
            public bool gpsLatOffsetValid { get; set; }
            [BitFieldInfo(9, 1)]
            public bool gpsLonOffsetValid { get; set; }
            [BitFieldInfo(10, 1)]
            public bool aircraftRegistrationValid { get; set; }
            [BitFieldInfo(11, 1)]
            public bool stallSpeedValid { get; set; }
            [BitFieldInfo(12, 1)]
            public bool emitterTypeValid { get; set; }
            [BitFieldInfo(13, 1)]
            public bool defaultESEnableValid { get; set; }
            [BitFieldInfo(14, 1)]
            public bool defaultModeSEnableValid { get; set; }
            [BitFieldInfo(15, 1)]
            public bool defaultModeCEnableValid { get; set; }
            [BitFieldInfo(16, 1)]
            public bool defaultModeAEnableValid { get; set; }
            [BitFieldInfo(17, 1)]
            public bool rfu2 { get; set; }
            [BitFieldInfo(18, 1)]
            public bool defaultMode3CodeValid { get; set; }
            [BitFieldInfo(19, 1)]
            public bool rfu3 { get; set; }
            [BitFieldInfo(20, 1)]
            public bool txAttenValueValid { get; set; }
            [BitFieldInfo(21, 1)]
            public bool rfu4 { get; set; }
            [BitFieldInfo(22, 1)]
            public bool defaultPINCodeValid { get; set; }
            [BitFieldInfo(23, 1)]
            public bool defaultNationalOriginCodeValid { get; set; }
            [BitFieldInfo(24, 1)]
            public bool defaultM5ControlXbitReplyModeValid { get; set; }
            [BitFieldInfo(25, 1)]
            public bool defaultMode1CodeValid { get; set; }
            [BitFieldInfo(26, 1)]
            public bool defaultMode2CodeValid { get; set; }
            [BitFieldInfo(27, 1)]
            public bool mode5L2BEmitterCode { get; set; }
            [BitFieldInfo(28, 1)]
            public bool mode5L2BUncompensatedLatency { get; set; }
            [BitFieldInfo(29, 1)]
            public bool link16JTIDSUnitNumber { get; set; }
            [BitFieldInfo(30, 1)]
            public bool unitReferenceNumber { get; set; }
        }

        public uint icaoAddress;
        public byte maxAircraftSpeed;
        public ushort stallSpeed_kn;
        public byte aircraftLengthWidth;
        public string aircraftRegistration;

        public byte gpsLatOffset;
        public byte gpsLonOffset;

        public byte emitterType;
        public bool uatInCapability;
        public bool es1090InCapability;
        public byte sil;
        public byte sda;
        public MODE5_ENABLE_STATES defaultMode5EnableStates;
        public byte defaultControlMode;
        public bool defaultMode3XBit;
        public bool defaultOtherXBit;
        public ushort defaultMode1Code;
        public ushort defaultMode2Code;
        public ushort defaultMode3Code;
        public ushort defaultPINCode;
        public ushort defaultNationalOriginCode;
        public byte testMode;
        public ushort txAttenValue;
        public byte mode5L2BEmitterCode;
        public byte mode5L2BUncompensatedLatency;
        public ushort link16JTIDSUnitNumber;
        public uint unitReferenceNumber;
        public bool baroAltSourceExternal;

        public ValidityFlagStruct validityFlags;
    }

    /// <summary>
    /// Plain field container; each suffix names the unit its value is kept in, so any conversion
    /// must match it.
    /// </summary>
    public class GPS_DATA
    {
        public double latitude_dd;
        public double longitude_dd;
        public int altitude_mm;

        public uint HPL_mm;
        public uint VPL_cm;

        public uint HFOM_mm;
        public ushort VFOM_cm;

        public ushort horizontalVelocityFOM_mmps;
        public ushort verticalVelocityFOM_mmps;

        public short verticalVelocity_cmps;
        public int northSouthVelocity_mmps;
        public int eastWestVelocity_mmps;

        public byte gpsFixType;

        public bool hplFDActive;
        public bool integrityFaultActive;
        public bool horizontalReferenceMagneticNorth;

        public byte numSatellitesInSolution;

    }

    public class Mode5ControlMessage : Message
    {
        public Mode5ControlMessage()
        {
            MessageId = Message.Id.Mode5_Transponder_Control;
            Version = 1;
        }
        public Mode5ControlMessage(Message message)
            : base(message)
        {
        }

        public override byte[] mode5Payload
        {
            // Builds a 25-byte body when flightID holds eight bytes: flags at 0, baro altitude at
            // 1 to 4, Mode 3 code at 5 and 6, emergency state at 7, flight id at 8 to 15, a second
            // flag byte at 16, ICAO override at 17 to 19, Mode 1 and Mode 2 codes at 20 to 23 and
            // a third flag byte at 24. controlData must be assigned first, as neither constructor
            // creates it.
            get
            {
                byte v = 0;
                List<byte> data = new List<byte>();

                // Bits 7 to 4 carry the ES, S, C and 3A enables and bits 3 and 2 ident and
                // on-ground; bits 1 and 0 stay zero.
                v |= (byte)(controlData.mode5EnableStates.modeESEnabled ? 0x80 : 0x00);
                v |= (byte)(controlData.mode5EnableStates.modeSEnabled ? 0x40 : 0x00);
                v |= (byte)(controlData.mode5EnableStates.modeCEnabled ? 0x20 : 0x00);
                v |= (byte)(controlData.mode5EnableStates.mode3AEnabled ? 0x10 : 0x00);
                v |= (byte)(controlData.identActive ? 0x08 : 0x00);
                v |= (byte)(controlData.onGround ? 0x04 : 0x00);

                data.Add(v);

                // Shifting the signed int keeps the sign, so -1 mm is sent as FF FF FF FF.
                data.Add((byte)(controlData.baroAltitude_mm & 0xFF));
                data.Add((byte)((controlData.baroAltitude_mm >> 8) & 0xFF));
                data.Add((byte)((controlData.baroAltitude_mm >> 16) & 0xFF));
                data.Add((byte)((controlData.baroAltitude_mm >> 24) & 0xFF));

                // 16-bit codes go low byte first: 0x1234 is sent as 34 12.
                data.Add((byte)(controlData.mode3Code & 0xFF));
                data.Add((byte)((controlData.mode3Code & 0xFF00) >> 8));

                data.Add(controlData.emergencyState);

                data.AddRange(controlData.flightID);

                v = 0;
                // Only the low two bits of controlMode are kept, moved to bits 7 and 6: a
                // controlMode of 2 contributes 0x80.
                v |= (byte)((controlData.controlMode & 0x03) << 6);
                v |= (byte)(controlData.ejectRequested ? 0x20 : 0x00);
                v |= (byte)(controlData.emergencyBitEnabled ? 0x10 : 0x00);
                v |= (byte)(controlData.mode5EnableStates.mode1Enabled ? 0x08 : 0x00);
                v |= (byte)(controlData.mode5EnableStates.mode2Enabled ? 0x04 : 0x00);
                v |= (byte)(controlData.mode5EnableStates.mode5L1Enabled ? 0x02 : 0x00);
                v |= (byte)(controlData.mode5EnableStates.mode5L2Enabled ? 0x01 : 0x00);
                data.Add(v);

                // High byte first and the top byte dropped: 0xABCDEF is sent as AB CD EF.
                data.Add((byte)((controlData.icaoOverride & 0x00FF0000) >> 16));
                data.Add((byte)((controlData.icaoOverride & 0x0000FF00) >> 8));
                data.Add((byte)(controlData.icaoOverride & 0x000000FF));

                data.Add((byte)(controlData.mode1Code & 0xFF));
                data.Add((byte)((controlData.mode1Code & 0xFF00) >> 8));
                data.Add((byte)(controlData.mode2Code & 0xFF));
                data.Add((byte)((controlData.mode2Code & 0xFF00) >> 8));

                v = 0;
                // Bit 0 of this last byte stays zero.
                v |= (byte)(controlData.mode3XBITEnabled ? 0x80 : 0);
                v |= (byte)(controlData.otherXBITEnabled ? 0x40 : 0);
                v |= (byte)(controlData.zeroizeRequested ? 0x20 : 0);
                v |= (byte)(controlData.refuelHoldEnabled ? 0x10 : 0);
                v |= (byte)(controlData.flightLineTestEnabled ? 0x08 : 0);
                v |= (byte)(controlData.topAntennaDisabled ? 0x04 : 0);
                v |= (byte)(controlData.bottomAntennaDisabled ? 0x02 : 0);
                data.Add(v);

                return data.ToArray();
            }
        }

        public MODE5_CONTROL_DATA controlData;
    }

    public class Mode5StatusMessage : Message
    {
        /// <summary>
        /// Outgoing status messages are marked version 2; a received one takes its version from the
        /// payload instead.
        /// </summary>
        public Mode5StatusMessage()
        {
            MessageId = Message.Id.Mode5_Transponder_Status;
            Version = 2;
        }

        public Mode5StatusMessage(Message message)
            : base(message)
        {
        }
        /// <summary>
        /// Decodes in place into statusData at fixed offsets and decodes nothing when Version is 0.
        /// The fixed part needs at least 26 bytes; GPS time and altitude are read only when the
        /// array is long enough to hold them.
        /// </summary>
        public override byte[] mode5Payload
        {
            set
            {
                if (Version >= 1)
                {
                    int x = 0;
                    // Byte 0: ES, S, C and 3A enables in bits 7 to 4, then ident, functional Mode
                    // S fault, replied and on-ground in bits 3 to 0.
                    statusData.mode5EnableStates.modeESEnabled = ((value[x] & 0x80) > 0) ? true : false;
                    statusData.mode5EnableStates.modeSEnabled = ((value[x] & 0x40) > 0) ? true : false;
                    statusData.mode5EnableStates.modeCEnabled = ((value[x] & 0x20) > 0) ? true : false;
                    statusData.mode5EnableStates.mode3AEnabled = ((value[x] & 0x10) > 0) ? true : false;
                    statusData.identActive = ((value[x] & 0x08) > 0) ? true : false;
                    statusData.functionalModeSFault = ((value[x] & 0x04) > 0) ? true : false;
                    statusData.replied = ((value[x] & 0x02) > 0) ? true : false;
                    statusData.onGround = ((value[x] & 0x01) > 0) ? true : false;

                    x++;

                    // Bytes 1 to 3 form a 24-bit big-endian value times the scale factor: 0x400000
                    // decodes to about 90.0 and stays, while 0xC00000 gives about 270.0, which is
                    // above 90 and becomes about -90.0.
                    uint l = ((uint)value[x]) << 16; x++;
                    l |= ((uint)value[x]) << 8; ; x++;
                    l |= value[x++];
                    double lat = (l * 2.14576719912) / 100000.0;
                    statusData.latitude_dd = lat > 90.0 ? lat - 360.0 : lat;

                    // Bytes 4 to 6 hold longitude the same way, wrapped above 180: 0x800000 gives
                    // about 180.0 and stays positive, while 0x800001 becomes about -179.99998.
                    l = ((uint)value[x]) << 16; x++;
                    l |= ((uint)value[x]) << 8; ; x++;
                    l |= value[x++];
                    double lon = (l * 2.14576719912) / 100000.0;
                    statusData.longitude_dd = lon > 180.0 ? lon - 360.0 : lon;

                    // Bytes 7 to 10 form one little-endian word: top 12 bits altitude code, middle
                    // 12 bits horizontal velocity, low 8 bits ground track. A code of 0xFFF marks
                    // altitude invalid, though modeCAltitude_ft is still computed. Code 160 gives
                    // 160 × 25 - 1000 = 3000 ft, and a track byte of 64 gives 64 × 360 / 256 =
                    // 90°.
                    l = ((uint)value[x]); x++;
                    l |= ((uint)value[x]) << 8; ; x++;
                    l |= ((uint)value[x]) << 16; ; x++;
                    l |= ((uint)value[x]) << 24; x++;
                    statusData.modeCAltitudeValid = (l & 0xFFF00000) != 0xFFF00000 ? true : false;
                    statusData.modeCAltitude_ft = ((int)(l >> 20)) * 25 - 1000;
                    statusData.horizontalVeloctiy_kn = (l >> 8) & 0xFFF;
                    statusData.groundTrackHeading_deg = (l & 0xFF) * (360.0 / 256.0);

                    // Bytes 11 and 12 hold the Mode 3/A code, low byte first.
                    statusData.mode3ACode = value[x++];
                    statusData.mode3ACode |= (ushort)((value[x++]) << 8);

                    // Byte 13 splits into NACp in the high nibble and NIC in the low one: 0xA8
                    // gives NACp 10 and NIC 8.
                    statusData.NACp = (byte)(value[x] >> 4);
                    statusData.NIC = (byte)(value[x++] & 0x0F);

                    // Byte 14 is two's complement, so 0xF6 reads as -10.
                    statusData.hardwareTemp_c = (sbyte)value[x++];

                    // Byte 15: controlMode in bits 7 and 6, then ejectActive, emergencyBit and the
                    // mode1, mode2 and mode5L1 enables, with deviceModeSFault in bit 0.
                    statusData.controlMode = (byte)(value[x] >> 6);
                    statusData.ejectActive = ((value[x] & 0x20) > 0) ? true : false;
                    statusData.emergencyBit = ((value[x] & 0x10) > 0) ? true : false;
                    statusData.mode5EnableStates.mode1Enabled = ((value[x] & 0x08) > 0) ? true : false;
                    statusData.mode5EnableStates.mode2Enabled = ((value[x] & 0x04) > 0) ? true : false;
                    statusData.mode5EnableStates.mode5L1Enabled = ((value[x] & 0x02) > 0) ? true : false;
                    statusData.deviceModeSFault = ((value[x] & 0x01) > 0) ? true : false;

                    x++;

                    // Bytes 16 to 18 hold a 24-bit ICAO address, high byte first, unlike the
                    // low-byte-first codes that follow.
                    l = ((uint)value[x]) << 16; x++;
                    l |= ((uint)value[x]) << 8; ; x++;
                    l |= value[x++];
                    statusData.icaoAddress = l;

                    // Bytes 19 to 22: the Mode 1 code, then the Mode 2 code, each low byte first.
                    statusData.mode1Code = value[x++];
                    statusData.mode1Code |= (ushort)(((uint)value[x++]) << 8);

                    statusData.mode2Code = value[x++];
                    statusData.mode2Code |= (ushort)(((uint)value[x++]) << 8);

                    // Byte 23 is read in bits 7 to 1; bit 0 is not read.
                    statusData.mode3XBit = ((value[x] & 0x80) > 0) ? true : false;
                    statusData.otherXBit = ((value[x] & 0x40) > 0) ? true : false;
                    statusData.zeroizeEnabled = ((value[x] & 0x20) > 0) ? true : false;
                    statusData.mode5EnableStates.mode5L2Enabled = ((value[x] & 0x10) > 0) ? true : false;
                    statusData.flightLineTestEnabled = ((value[x] & 0x08) > 0) ? true : false;
                    statusData.transponderBISTPassed = ((value[x] & 0x04) > 0) ? true : false;
                    statusData.cryptoBISTPassed = ((value[x] & 0x02) > 0) ? true : false;

                    x++;

                    // Byte 24 holds caution flags in bits 7 to 2.
                    statusData.cautionStatus.cryptoNotInstalled = ((value[x] & 0x80) > 0) ? true : false;
                    statusData.cautionStatus.cryptoFail = ((value[x] & 0x40) > 0) ? true : false;
                    statusData.cautionStatus.lackOfMode5Key = ((value[x] & 0x20) > 0) ? true : false;
                    statusData.cautionStatus.mode5Disabled = ((value[x] & 0x10) > 0) ? true : false;
                    statusData.cautionStatus.mode5ReplyFailure = ((value[x] & 0x08) > 0) ? true : false;
                    statusData.cautionStatus.todStale = ((value[x] & 0x04) > 0) ? true : false;

                    x++;

                    // Byte 25 has reply flags in bits 7 to 5 for every version; bits 4 to 1 are
                    // read only from version 2 on, so version 1 leaves those four fields as they
                    // were.
                    statusData.m5Replied = ((value[x] & 0x80) > 0) ? true : false;
                    statusData.lethalNonReply = ((value[x] & 0x40) > 0) ? true : false;
                    statusData.lethalInterrogation = ((value[x] & 0x20) > 0) ? true : false;

                    if (Version >= 2)
                    {
                        statusData.barometerBITFail = ((value[x] & 0x10) > 0) ? true : false;
                        statusData.gnssBITFail = ((value[x] & 0x08) > 0) ? true : false;
                        statusData.topAntennaDisconnect = ((value[x] & 0x04) > 0) ? true : false;
                        statusData.bottomAntennaDisconnect = ((value[x] & 0x02) > 0) ? true : false;
                    }

                    x++;

                    // Optional GPS time at bytes 26 to 29, high byte first. Values of 0 and
                    // 0xFFFFFFFF are rejected, leaving gpsTime_s and gpsTimeValid unchanged.
                    if (value.Length >= (x + 4))
                    {
                        UInt32 gpsTime_s = 0;
                        gpsTime_s = (uint)value[x] << 24; x++;
                        gpsTime_s |= (uint)value[x] << 16; x++;
                        gpsTime_s |= (uint)value[x] << 8; x++;
                        gpsTime_s |= (uint)value[x]; x++;
                        if (gpsTime_s < UInt32.MaxValue && gpsTime_s > 0)
                        {
                            statusData.gpsTime_s = gpsTime_s;
                            statusData.gpsTimeValid = true;
                        }
                    }

                    // Optional altitude at bytes 30 to 33, read by BitConverter in platform order,
                    // unlike the big-endian GPS time. x moves past the GPS time only when those
                    // bytes exist, so altitude needs at least 34 bytes.
                    if (value.Length >= (x + 4))
                    {
                        statusData.altitude_mm = BitConverter.ToInt32(value, x);
                    }
                }
            }
        }
        /// <summary>
        /// Created with the message and written in place, so decoding a second payload into the
        /// same message layers new values over the old.
        /// </summary>
        public MODE5_STATUS_DATA statusData = new MODE5_STATUS_DATA();
    }

    public class Mode5KIVMessage : Message
    {
        public Mode5KIVMessage()
        {
            MessageId = Message.Id.Mode5_KIV_Emulator_Passthru;
            Version = 1;
        }

        public Mode5KIVMessage(Message message)
            : base(message)
        {
        }

        /// <summary>
        /// Pass-through body: the array is stored and returned as the same instance with no copy or
        /// parsing, so a caller's later changes to it show in the message.
        /// </summary>
        public override byte[] mode5Payload
        {
            get
            {
                return buffer;
            }
            set
            {
                buffer = value;
            }
        }

        public byte[] buffer;
    }
}
