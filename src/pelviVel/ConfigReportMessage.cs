/*
 * Holds a device configuration report and converts it to and from a versioned binary payload. Both
 * directions of pelviVelPayload walk one fixed field order, and each stops after the last field
 * that belongs to the current Version. Versions 1 through 8 yield 25, 53, 73, 75, 76, 94, 100 and
 * 102 bytes. Reading works by absolute offsets and writing by appending, so the two directions
 * must be changed together. Most multi-byte fields pass through Endian(), but DeviceUuid, the two
 * CRCs and the last four ushort fields are written and read in BitConverter's native order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Gdl90.pelviVel
{
    public class ConfigReportMessage : Message
    {
        /// <summary>
        /// Full field layout this class knows. The parameterless constructor copies it into
        /// Version, so a new report serializes all 102 bytes.
        /// </summary>
        internal override byte MessageVersion { get { return 8; } }

        public pelviVelGnssType GnssType { get; set; }
        public byte DeviceFirmwareId { get; set; }
        public byte DeviceHardwareId { get; set; }
        public byte DeviceHardwareVersion { get; set; }
        public byte DeviceVersionMajor { get; set; }
        public byte DeviceVersionMinor { get; set; }
        public byte DeviceVersionBuild { get; set; }
        public byte GnssHardwareVersion { get; set; }
        public byte GnssVersionMajor { get; set; }
        public byte GnssVersionMinor { get; set; }
        public byte GnssVersionBuild { get; set; }
        public ushort StallSpeed { get; set; }
        public byte AircraftLengthWidth { get; set; }
        public byte GpsAntennaOffset { get; set; }
        public byte SIL { get; set; }
        public byte SDA { get; set; }
        public byte OutputFormat { get; set; }
        public byte TxControl { get; set; }
        public ushort SniffThreshold { get; set; }
        public ushort DefaultVfrCode { get; set; }
        public byte MaxAirspeed { get; set; }
        public byte AdsbInCapability { get; set; }
        public byte CsidLogic { get; set; }
        public byte Anonymous { get; set; }
        public string FlightPlanId { get; set; }
        public byte SetupSource { get; set; }
        public byte ControlSource { get; set; }
        public byte GpsSource { get; set; }
        public byte TrafficSink { get; set; }
        /// <summary>
        /// ComConfig.Length is taken as 7 here: the setter reads ConfiguredCallsign at fixed offset
        /// 53, which equals 39 + 2 × 7. A different length would shift every later field.
        /// </summary>
        public ComConfig Com1 { get; set; } = new ComConfig(new byte[ComConfig.Length]);
        public ComConfig Com2 { get; set; } = new ComConfig(new byte[ComConfig.Length]);
        public string ConfiguredCallsign { get; set; }
        public UInt32 ConfiguredIcao { get; set; }
        public UInt64 DeviceUuid { get; set; }
        public byte BaroSource { get; set; }
        public LedFunction LedCapability { get; set; }
        public LedFunction LedState { get; set; }
        public byte EmitterCategory { get; set; }
        public byte TmFlightPlanIdTimeout { get; set; }
        public byte TmPressureAltitudeTimeout { get; set; }
        public ushort TmPressureAtitudeTolerance { get; set; }
        public byte TmPressureAltitudeEmaWidth { get; set; }
        public byte PressureAltitudeMode { get; set; }
        public Int32 PressureSensorCalibrationOffset { get; set; }
        public UInt32 DeviceCrc { get; set; }
        public UInt32 GnssCrc { get; set; }
        public ushort AntiCollisionOnPulseWidth { get; set; }
        public ushort AntiCollisionTimeBetweenPulses { get; set; }
        public ushort AntiCollisionNumPulses { get; set; }
        public ushort InitialFlightPlanId { get; set; }

        /// <summary>
        /// Builds an outgoing report with the full field layout and every property at its default.
        /// </summary>
        public ConfigReportMessage() {
            MessageSubtype = Subtype.ConfigReport;
            Version = MessageVersion;
        }

        /// <summary>
        /// Wraps a received message. Version then comes from the base class, not from
        /// MessageVersion, and decides how far the payload setter reads.
        /// </summary>
        public ConfigReportMessage(Message message)
            : base(message) { }

        /// <summary>
        /// Appends fields in wire order and returns early at each version boundary. Example: with
        /// Version 3 the output ends after BaroSource, 73 bytes in all. A Version outside 1–7
        /// writes all 102 bytes.
        /// </summary>
        public override byte[] pelviVelPayload {
            get {
                List<byte> bytes = new List<byte>();
                bytes.Add((byte)GnssType);
                bytes.Add(DeviceFirmwareId);
                bytes.Add(DeviceHardwareId);
                bytes.Add(DeviceHardwareVersion);
                bytes.Add(DeviceVersionMajor);
                bytes.Add(DeviceVersionMinor);
                bytes.Add(DeviceVersionBuild);
                bytes.Add(GnssHardwareVersion);
                bytes.Add(GnssVersionMajor);
                bytes.Add(GnssVersionMinor);
                bytes.Add(GnssVersionBuild);
                // StallSpeed occupies bytes 11–12. The setter reverses this with ToUInt16 at
                // offset 11 followed by Endian().
                bytes.AddRange(BitConverter.GetBytes(StallSpeed.Endian()));
                bytes.Add(AircraftLengthWidth);
                bytes.Add(GpsAntennaOffset);
                bytes.Add(SIL);
                bytes.Add(SDA);
                bytes.Add(OutputFormat);
                bytes.Add(TxControl);
                bytes.AddRange(BitConverter.GetBytes(SniffThreshold.Endian()));
                bytes.AddRange(BitConverter.GetBytes(DefaultVfrCode.Endian()));
                bytes.Add(MaxAirspeed);
                bytes.Add(AdsbInCapability);
                // Version 1 ends here at 25 bytes, after AdsbInCapability at offset 24.
                if (Version == 1)
                    return bytes.ToArray();

                bytes.Add(CsidLogic);
                bytes.Add(Anonymous);
                // A null id is treated as empty and padded with spaces. The encoded bytes are then
                // cut to 8. Example: "AB" becomes "AB" plus six spaces, and a 10-character id
                // keeps only its first 8 bytes. Encoding.ASCII turns each non-ASCII character into
                // '?', so it still takes one byte.
                bytes.AddRange(Encoding.ASCII.GetBytes((FlightPlanId ?? "").PadRight(8, ' ')).SubArray(0, 8));
                bytes.Add(SetupSource);
                bytes.Add(ControlSource);
                bytes.Add(GpsSource);
                bytes.Add(TrafficSink);
                bytes.AddRange(Com1.ToArray());
                bytes.AddRange(Com2.ToArray());
                if (Version == 2)
                    return bytes.ToArray();
                bytes.AddRange(Encoding.ASCII.GetBytes((ConfiguredCallsign ?? "").PadRight(8, ' ')).SubArray(0, 8));
                // Only three of the four converted bytes are kept, so the ICAO address takes
                // offsets 61–63.
                bytes.AddRange(BitConverter.GetBytes(ConfiguredIcao.Endian()).SubArray(1, 3));
                // No Endian() call here, unlike the fields before it, so the byte order follows
                // the host.
                bytes.AddRange(BitConverter.GetBytes(DeviceUuid));
                bytes.Add(BaroSource);
                if (Version == 3)
                    return bytes.ToArray();
                bytes.Add((byte)LedCapability);
                bytes.Add((byte)LedState);
                if (Version == 4)
                    return bytes.ToArray();
                bytes.Add(EmitterCategory);
                if (Version == 5)
                    return bytes.ToArray();
                bytes.Add(TmFlightPlanIdTimeout);
                bytes.Add(TmPressureAltitudeTimeout);
                bytes.AddRange(BitConverter.GetBytes(TmPressureAtitudeTolerance.Endian()));
                bytes.Add(TmPressureAltitudeEmaWidth);
                bytes.Add(PressureAltitudeMode);
                bytes.AddRange(BitConverter.GetBytes(PressureSensorCalibrationOffset.Endian()));
                bytes.AddRange(BitConverter.GetBytes(DeviceCrc));
                bytes.AddRange(BitConverter.GetBytes(GnssCrc));
                if (Version == 6)
                    return bytes.ToArray();
                bytes.AddRange(BitConverter.GetBytes(AntiCollisionOnPulseWidth));
                bytes.AddRange(BitConverter.GetBytes(AntiCollisionTimeBetweenPulses));
                bytes.AddRange(BitConverter.GetBytes(AntiCollisionNumPulses));
                if (Version == 7)
                    return bytes.ToArray();
                bytes.AddRange(BitConverter.GetBytes(InitialFlightPlanId));
                return bytes.ToArray();
            }
            set {
                // Each field is read at the offset where the getter places it. Nothing checks the
                // length first: if the payload is shorter than Version requires, an indexer or
                // BitConverter read throws.
                GnssType = (pelviVelGnssType)value[0];
                DeviceFirmwareId = value[1];
                DeviceHardwareId = value[2];
                DeviceHardwareVersion = value[3];
                DeviceVersionMajor = value[4];
                DeviceVersionMinor = value[5];
                DeviceVersionBuild = value[6];
                GnssHardwareVersion = value[7];
                GnssVersionMajor = value[8];
                GnssVersionMinor = value[9];
                GnssVersionBuild = value[10];
                StallSpeed = BitConverter.ToUInt16(value, 11).Endian();
                AircraftLengthWidth = value[13];
                GpsAntennaOffset = value[14];
                SIL = value[15];
                SDA = value[16];
                OutputFormat = value[17];
                TxControl = value[18];
                SniffThreshold = BitConverter.ToUInt16(value, 19).Endian();
                DefaultVfrCode = BitConverter.ToUInt16(value, 21).Endian();
                MaxAirspeed = value[23];
                AdsbInCapability = value[24];
                if (Version == 1)
                    return;

                CsidLogic = value[25];
                Anonymous = value[26];
                // The 8 bytes are decoded as they are, so trailing padding spaces stay in
                // FlightPlanId.
                FlightPlanId = Encoding.ASCII.GetString(value, 27, 8);
                SetupSource = value[35];
                ControlSource = value[36];
                GpsSource = value[37];
                TrafficSink = value[38];
                // Com1 and Com2 are rebuilt from consecutive ComConfig.Length slices starting at
                // offset 39.
                Com1 = new ComConfig(value.SubArray(39, ComConfig.Length));
                Com2 = new ComConfig(value.SubArray(39 + ComConfig.Length, ComConfig.Length));
                if (Version == 2)
                    return;
                ConfiguredCallsign = Encoding.ASCII.GetString(value, 53, 8);
                // This reads four bytes from offset 61, one more than the field holds, because
                // offset 64 starts DeviceUuid. After Endian(), the right shift by 8 and the 24-bit
                // mask keep only a three-byte value.
                ConfiguredIcao = BitConverter.ToUInt32(value, 61).Endian() >> 8 & 0xffFFff;
                DeviceUuid = BitConverter.ToUInt64(value, 64);
                BaroSource = value[72];
                if (Version == 3)
                    return;

                // The raw byte is cast straight to LedFunction. A value with no matching member is
                // kept as a number.
                LedCapability = (LedFunction)value[73];
                LedState = (LedFunction)value[74];
                if (Version == 4)
                    return;

                EmitterCategory = value[75];
                if (Version == 5)
                    return;

                TmFlightPlanIdTimeout = value[76];
                TmPressureAltitudeTimeout = value[77];
                TmPressureAtitudeTolerance = BitConverter.ToUInt16(value, 78).Endian();
                TmPressureAltitudeEmaWidth = value[80];
                PressureAltitudeMode = value[81];
                // The offset is stored as a signed 32-bit value, so negative calibrations survive
                // the Endian() round trip.
                PressureSensorCalibrationOffset = BitConverter.ToInt32(value, 82).Endian();
                DeviceCrc = BitConverter.ToUInt32(value, 86);
                GnssCrc = BitConverter.ToUInt32(value, 90);

                if (Version == 6)
                    return;

                // These three ushorts and InitialFlightPlanId skip Endian(), matching how the
                // getter writes them.
                AntiCollisionOnPulseWidth = BitConverter.ToUInt16(value, 94);
                AntiCollisionTimeBetweenPulses = BitConverter.ToUInt16(value, 96);
                AntiCollisionNumPulses = BitConverter.ToUInt16(value, 98);
                if (Version == 7)
                    return;

                InitialFlightPlanId = BitConverter.ToUInt16(value, 100);
            }
        }

        /// <summary>
        /// Cast from payload byte 0. Any other byte value is kept as an unnamed enum value.
        /// </summary>
        public enum pelviVelGnssType : byte
        {
            Unknown = 0,
            FyxNav = 1
        }
    }
}
