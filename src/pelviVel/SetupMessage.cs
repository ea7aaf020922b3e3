/*
 * Setup message of the pelviVel family, whose body after the pelviVel header grows by version.
 * Each version keeps the earlier fields at their offsets and appends a group, so bodies are 4, 6,
 * 10, 38, 39, 41, 51, 53, 59 and 61 bytes long for versions 1 to 10. Both directions of
 * pelviVelPayload test Version after each group and stop there. Version is set to 10 by the
 * parameterless constructor or read from the header before the body when decoding, and it decides
 * how much is built or read. ComConfig packs each of the two serial-port blocks into seven bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Gdl90.pelviVel
{
    /// <summary>
    /// Seven bytes: Rate, DataFormat and Physical, then InProtocol at offset 3 and OutProtocol at
    /// offset 5, both through Endian(); ToArray writes the same order back. The properties have no
    /// setters, so a changed port needs a new instance built from bytes.
    /// </summary>
    public class ComConfig      // This structure appears with in the pelviVel Setup Message
    {
        public byte Rate { get; }
        public byte DataFormat { get; }
        public byte Physical { get; }
        public UInt16 InProtocol { get; }
        public UInt16 OutProtocol { get; }
        // 7 bytes total

        public static int Length { get { return 7; } }      

        /// <summary>
        /// Needs at least seven bytes, else indexing or BitConverter throws; bytes past the seventh
        /// are ignored.
        /// </summary>
        public ComConfig(byte[] data)
        {
            Rate = data[0];
            DataFormat = data[1];
            Physical = data[2];
            InProtocol = BitConverter.ToUInt16(data, 3).Endian();
            OutProtocol = BitConverter.ToUInt16(data, 5).Endian();
        }

        public byte[] ToArray()
        {
            var b = new List<byte>() { Rate, DataFormat, Physical };
            b.AddRange(BitConverter.GetBytes(InProtocol.Endian()));
            b.AddRange(BitConverter.GetBytes(OutProtocol.Endian()));
            return b.ToArray();
        }
    }

    // Version 10
    public class SetupMessage : Message
    {
        /// <summary>
        /// Only the parameterless constructor uses this; decoding takes Version from the received
        /// header.
        /// </summary>
        internal override byte MessageVersion
        {
            get
            {
                return 0x0A;
            }
        }

        public byte SIL { get; set; }
        public byte SDA { get; set; }
        public UInt16 SniffThreshold { get; set; }
        // Version 1 message ends

        public byte OutputFormat { get; set; }     // Enter Data
        public byte TxControl { get; set; }        // Enter Transmit Control
        // Version 2 message ends

        public UInt16 DefaultVfrCode { get; set; }    // When the application determines the plane is flying VFR, this will be the code transmitted.
        public byte MaxAirspeed { get; set; }     // External heading displays typically require this value.
        public byte AdsbInCapability { get; set; }     // External heading displays typically require this value.
        // Version 3 message ends

        public byte CsidLogic { get; set; }         // Enable Csid Logic output on the Alert output signal
        public byte Anonymous { get; set; }         // When true, use ICAO 000000h as the ICAO Address
        public string FlightPlanId { get; set; }     // ASCII: 8 Characters

        public byte SetupSource { get; set; }
        public byte ControlSource { get; set; }
        public byte GpsSource { get; set; }
        public byte TrafficSink { get; set; }
        /// <summary>
        /// Both ports start as seven zero bytes, so building a version 4 or later body meets no
        /// null port unless one is assigned.
        /// </summary>
        public ComConfig Com1 { get; set; } = new ComConfig(new byte[ComConfig.Length]);
        public ComConfig Com2 { get; set; } = new ComConfig(new byte[ComConfig.Length]);
        // Version 4 message ends

        public byte BaroSource { get; set; }
        // Version 5 message ends

        public LedFunction LedCapability { get; set; }
        public LedFunction LedState { get; set; }
        // Version 6 message ends

        public byte TmFlightPlanIdTimeout { get; set; }

        public byte TmPressureAltitudeTimeout { get; set; }
        public UInt16 TmPressureAtitudeTolerance { get; set; }
        public byte TmPressureAltitudeEmaWidth { get; set; }
        public byte PressureAltitudeMode { get; set; }
        public Int32 PressureSensorCalibrationOffset { get; set; }
        // Version 7 message ends

        public UInt16 ProductHardwareId { get; set; }
        // Version 8 message ends

        public UInt16 AntiCollisionOnPulseWidth { get; set; }
        public UInt16 AntiCollisionTimeBetweenPulses { get; set; }
        public UInt16 AntiCollisionNumPulses { get; set; }
        // Version 9 message ends

        public UInt16 InitialFlightPlanId { get; set; }
        // Version 10 message ends


        public SetupMessage()
        {
            MessageSubtype = pelviVel.Message.Subtype.Setup;
            // A new message is built in the full version 10 layout unless Version is changed
            // before Payload is read.
            Version = MessageVersion;
        }

        /// <summary>
        /// The base constructors assign Payload, so Signature, MessageSubtype and Version come from
        /// the received bytes, and then this class's setter reads the fields that version holds.
        /// </summary>
        public SetupMessage(Message message) : base(message)
        {
        }

        /// <summary>
        /// Set all properties of this SetupMessage to 0xFF to preserve device settings in the event of a factory reset.
        /// </summary>
        public void Invalidate()
        {
            SIL = 0xFF;
            SDA = 0xFF;
            SniffThreshold = 0xFFFF;
            OutputFormat = 0xFF;
            TxControl = 0xFF;
            DefaultVfrCode = 0xFFFF;
            MaxAirspeed = 0xFF;
            AdsbInCapability = 0xFF;
            CsidLogic = 0xFF;
            Anonymous = 0xFF;
            // Null makes the getter write eight 0xFF bytes in place of the flight plan id.
            FlightPlanId = null;
            SetupSource = 0xFF;
            ControlSource = 0xFF;
            GpsSource = 0xFF;
            TrafficSink = 0xFF;
            // 0xFF in every byte gives 0xFFFF protocols whatever order Endian() uses.
            Com1 = new ComConfig(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
            Com2 = new ComConfig(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
            BaroSource = 0xFF;
            LedCapability = (LedFunction)0xFF;
            LedState = (LedFunction)0xFF;
            TmFlightPlanIdTimeout = 0xFF;
            TmPressureAltitudeTimeout = 0xFF;
            TmPressureAtitudeTolerance = 0xFFFF;
            TmPressureAltitudeEmaWidth = 0xFF;
            PressureAltitudeMode = 0xFF;
            // Four 0xFF bytes read as Int32 are -1 in either byte order.
            PressureSensorCalibrationOffset = BitConverter.ToInt32(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, 0);
            ProductHardwareId = 0xFFFF;
            AntiCollisionOnPulseWidth = 0xFFFF;
            AntiCollisionTimeBetweenPulses = 0xFFFF;
            AntiCollisionNumPulses = 0xFFFF;
            InitialFlightPlanId = 0;
        }

        public override byte[] pelviVelPayload
        {
            get
            {
                var payload = new List<byte>();
                payload.Add(SIL);
                payload.Add(SDA);
                payload.AddRange(BitConverter.GetBytes(SniffThreshold.Endian()));

                // A version outside 1 to 9 passes every check, so 0, 10 and anything above 10 all
                // give the full 61-byte body.
                if (Version == 1)
                    return payload.ToArray();

                payload.Add(OutputFormat);
                payload.Add(TxControl);

                if (Version == 2)
                    return payload.ToArray();

                payload.AddRange(BitConverter.GetBytes(DefaultVfrCode.Endian()));
                payload.Add(MaxAirspeed);
                payload.Add(AdsbInCapability);

                if (Version == 3)
                    return payload.ToArray();

                payload.Add(CsidLogic);
                payload.Add(Anonymous);

                // Reading Payload stores the padded id back into FlightPlanId, so N123 becomes
                // N123 followed by four spaces; PadRight never shortens, and characters outside
                // ASCII encode as '?'.
                if (FlightPlanId != null)
                {
                    FlightPlanId = FlightPlanId.PadRight(8, ' ');   // Restrict the callsign to the first 8 chars, pad it out as required.
                    payload.AddRange(Encoding.ASCII.GetBytes(FlightPlanId).SubArray(0, 8));
                }
                else
                {
                    payload.AddRange(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
                }

                payload.Add(SetupSource);
                payload.Add(ControlSource);
                payload.Add(GpsSource);
                payload.Add(TrafficSink);
                payload.AddRange(Com1.ToArray());
                payload.AddRange(Com2.ToArray());

                // Version 4 ends at 38 bytes: 10 before, two flags, eight id bytes, four sources
                // and two seven-byte ports.
                if (Version == 4)
                    return payload.ToArray();

                payload.Add(BaroSource);

                if (Version == 5)
                    return payload.ToArray();

                payload.Add((byte)LedCapability);
                payload.Add((byte)LedState);

                if (Version == 6)
                    return payload.ToArray();

                payload.Add(TmFlightPlanIdTimeout);
                payload.Add(TmPressureAltitudeTimeout);
                payload.AddRange(BitConverter.GetBytes(TmPressureAtitudeTolerance.Endian()));
                payload.Add(TmPressureAltitudeEmaWidth);
                payload.Add(PressureAltitudeMode);
                payload.AddRange(BitConverter.GetBytes(PressureSensorCalibrationOffset));

                // Version 7 ends at 51 bytes, with the calibration offset taking the last four.
                if (Version == 7)
                    return payload.ToArray();

                payload.AddRange(BitConverter.GetBytes(ProductHardwareId.Endian()));

                if (Version == 8)
                    return payload.ToArray();

                payload.AddRange(BitConverter.GetBytes(AntiCollisionOnPulseWidth.Endian()));
                payload.AddRange(BitConverter.GetBytes(AntiCollisionTimeBetweenPulses.Endian()));
                payload.AddRange(BitConverter.GetBytes(AntiCollisionNumPulses.Endian()));

                if (Version == 9)
                    return payload.ToArray();

                payload.AddRange(BitConverter.GetBytes(InitialFlightPlanId.Endian()));

                // A version 10 body ends here at 61 bytes.
                return payload.ToArray();
            }

            set
            {
                // value must hold the whole layout of the current Version, for example 10 bytes
                // for version 3; a shorter array throws partway, after the earlier fields are
                // already assigned. Fields past that version keep their previous values.
                SIL = value[0];
                SDA = value[1];
                SniffThreshold = BitConverter.ToUInt16(value, 2).Endian();
                if (Version == 1)
                    return;

                OutputFormat = value[4];
                TxControl = value[5];

                if (Version == 2)
                    return;

                DefaultVfrCode = BitConverter.ToUInt16(value, 6).Endian();
                MaxAirspeed = value[8];
                AdsbInCapability = value[9];

                if (Version == 3)
                    return;

                CsidLogic = value[10];
                Anonymous = value[11];
                // The eight bytes are read as they are, padding included; eight 0xFF bytes, as
                // written for a null id, decode as eight '?' characters, not as null.
                FlightPlanId = Encoding.ASCII.GetString(value, 12, 8);

                SetupSource = value[20];
                ControlSource = value[21];
                GpsSource = value[22];
                TrafficSink = value[23];
                // Com1 occupies offsets 24 to 30 and Com2 offsets 31 to 37.
                Com1 = new ComConfig(value.SubArray(24, ComConfig.Length));
                Com2 = new ComConfig(value.SubArray(31, ComConfig.Length));

                if (Version == 4)
                    return;

                BaroSource = value[38];

                if (Version == 5)
                    return;

                LedCapability = (LedFunction)value[39];
                LedState = (LedFunction)value[40];

                if (Version == 6)
                    return;

                TmFlightPlanIdTimeout = value[41];
                TmPressureAltitudeTimeout = value[42];
                TmPressureAtitudeTolerance = BitConverter.ToUInt16(value, 43).Endian();
                TmPressureAltitudeEmaWidth = value[45];
                PressureAltitudeMode = value[46];
                PressureSensorCalibrationOffset = BitConverter.ToInt32(value, 47);

                if (Version == 7)
                    return;

                ProductHardwareId = BitConverter.ToUInt16(value, 51).Endian();

                if (Version == 8)
                    return;

                AntiCollisionOnPulseWidth = BitConverter.ToUInt16(value, 53).Endian();
                AntiCollisionTimeBetweenPulses = BitConverter.ToUInt16(value, 55).Endian();
                AntiCollisionNumPulses = BitConverter.ToUInt16(value, 57).Endian();

                if (Version == 9)
                    return;

                // Offsets 59 and 60, the last two of the 61-byte version 10 body.
                InitialFlightPlanId = BitConverter.ToUInt16(value, 59).Endian();
            }
        }

    }
}
