/*
 * Decodes extended GPS, sensor, transponder configuration and transponder status payloads, and
 * encodes transponder message requests. Sensor payloads carry a type byte first; SensorMessage
 * strips it and hands the rest to the virtual SensorPayload, which the AHRS, baro, CO and device
 * subclasses override with their own fixed layouts. Most multi-byte fields are read with
 * BitConverter in host byte order. The transponder classes mix hand-assembled big-endian fields,
 * little-endian fields and fields converted with Endian().
 */
namespace Gdl90
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Fixed 42-byte layout: fix type and satellite count as single bytes, then ten 4-byte fields
    /// from offset 2 through 41, all in host byte order without Endian().
    /// </summary>
    public class ExtGpsMessage : Message
    {
        public byte GpsFixType { get; set; }

        public byte NumSats { get; set; }

        public UInt32 GpsUtcTime { get; set; }

        public Int32 Latitude { get; set; }

        public Int32 Longitude { get; set; }

        public Int32 NorthVelocity { get; set; }

        public Int32 EastVelocity { get; set; }

        public Int32 VerticalVelocity { get; set; }

        public Int32 GeoAltitude { get; set; }

        public uint PositionAccuracy { get; set; }

        public uint VerticalAccuracy { get; set; }

        public uint VelocityAccuracy { get; set; }

        public ExtGpsMessage(Message message) : base(message.ToArray())
        { }

        public override byte[] Payload
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                GpsFixType = value[0];
                NumSats = value[1];
                // Offsets step by four from here: time at 2, latitude at 6, and so on up to
                // velocity accuracy at 38; a shorter payload makes BitConverter throw.
                GpsUtcTime = BitConverter.ToUInt32(value, 2);
                Latitude = BitConverter.ToInt32(value, 6);
                Longitude = BitConverter.ToInt32(value, 10);
                NorthVelocity = BitConverter.ToInt32(value, 14);
                EastVelocity = BitConverter.ToInt32(value, 18);
                VerticalVelocity = BitConverter.ToInt32(value, 22);
                GeoAltitude = BitConverter.ToInt32(value, 26);                
                PositionAccuracy = BitConverter.ToUInt32(value, 30);
                VerticalAccuracy = BitConverter.ToUInt32(value, 34);
                VelocityAccuracy = BitConverter.ToUInt32(value, 38);
            }
        }
    }

    public class SensorMessage : Message
    {
        /// <summary>
        /// Values are cast directly from the payload's first byte, so their order fixes the wire
        /// codes 0 to 3; an unknown byte becomes an unnamed enum value rather than an error.
        /// </summary>
        public enum Type : byte
        {
            AHRS = 0,
            Baro,
            CO,
            Device
        }

        /// <summary>
        /// Subclass parameterless constructors run this first, so each gets the sensor message ID
        /// before setting its own type.
        /// </summary>
        public SensorMessage()
        {
            MessageId = Id.Sensor;
        }

        public SensorMessage(Message message) : base(message.ToArray())
        { }

        public Type SensorType { get; set; }
        
        public override byte[] Payload
        {
            get
            {
                // Encoding prepends the type byte to whatever the subclass's SensorPayload
                // returns.
                var p = new List<byte> { (byte)SensorType };
                p.AddRange(SensorPayload);
                return p.ToArray();
            }
            set
            {
                // Decoding sets the type first, then assigns the remaining bytes through the
                // virtual SensorPayload, so the subclass override parses them.
                SensorType = (Type)value[0];
                SensorPayload = value.SubArray(1, value.Length - 1);
            }
        }

        /// <summary>
        /// In the base class this only stores the bytes after the type; subclasses override it to
        /// decode those bytes into fields.
        /// </summary>
        public virtual byte[] SensorPayload { get; set; }
    }

    /// <summary>
    /// AHRS layout of 64 bytes: four floats W, X, Y and Z at offsets 0–15, then four triples of
    /// 32-bit integers for acceleration, rate, magnetometer and attitude offset at 16, 28, 40 and
    /// 52.
    /// </summary>
    public class AhrsSensorMessage : SensorMessage
    {
        public AhrsSensorMessage()
        {
            SensorType = Type.AHRS;
        }

        public AhrsSensorMessage(Message message) : base(message)
        { }

        public float W { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; set; }

        public int[] Accel { get; set; }

        public int[] Rate { get; set; }

        public int[] Mag { get; set; }

        public int[] AttitudeOffset { get; set; }

        public override byte[] SensorPayload
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                W = BitConverter.ToSingle(value, 0);
                X = BitConverter.ToSingle(value, 4);
                Y = BitConverter.ToSingle(value, 8);
                Z = BitConverter.ToSingle(value, 12);
                // Each triple gets a new array, so arrays handed out after an earlier decode are
                // not overwritten.
                Accel = new int[3];
                Accel[0] = BitConverter.ToInt32(value, 16);
                Accel[1] = BitConverter.ToInt32(value, 20);
                Accel[2] = BitConverter.ToInt32(value, 24);
                Rate = new int[3];
                Rate[0] = BitConverter.ToInt32(value, 28);
                Rate[1] = BitConverter.ToInt32(value, 32);
                Rate[2] = BitConverter.ToInt32(value, 36);
                Mag = new int[3];
                Mag[0] = BitConverter.ToInt32(value, 40);
                Mag[1] = BitConverter.ToInt32(value, 44);
                Mag[2] = BitConverter.ToInt32(value, 48);
                AttitudeOffset = new int[3];
                AttitudeOffset[0] = BitConverter.ToInt32(value, 52);
                AttitudeOffset[1] = BitConverter.ToInt32(value, 56);
                AttitudeOffset[2] = BitConverter.ToInt32(value, 60);
            }
        }
    }
    
    /// <summary>
    /// Ten-byte layout in host byte order: a 32-bit pressure at 0, a 32-bit signed pressure
    /// altitude at 4 and a 16-bit signed temperature at 8.
    /// </summary>
    public class BaroSensorMessage : SensorMessage
    {
        public BaroSensorMessage()
        {
            SensorType = Type.Baro;
        }

        public BaroSensorMessage(Message message) : base(message)
        { }

        public UInt32 Pressure { get; set; }

        public Int32 PressureAlt { get; set; }

        public Int16 Temperature { get; set; }

        public override byte[] SensorPayload
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                Pressure = BitConverter.ToUInt32(value, 0);
                PressureAlt = BitConverter.ToInt32(value, 4);
                Temperature = BitConverter.ToInt16(value, 8);
            }
        }
    }

    /// <summary>
    /// Four-byte layout: a 16-bit level, then one state byte and one status byte cast straight to
    /// the enums below.
    /// </summary>
    public class CoSensorMessage : SensorMessage
    {
        /// <summary>
        /// Enum values are the wire codes, so reordering them changes decoding.
        /// </summary>
        public enum State : byte
        {
            Normal = 0,
            SelftestFail,
            Alarm,
            AlarmMuted
        }

        public enum Status : byte
        {
            Good = 0,
            Bad
        }

        public CoSensorMessage()
        {
            SensorType = Type.CO;
        }

        public CoSensorMessage(Message message) : base(message)
        { }

        public UInt16 CoLevel { get; set; }

        public State CoSensorState { get; set; }

        public Status CoSensorStatus { get; set; }

        public override byte[] SensorPayload
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                CoLevel = BitConverter.ToUInt16(value, 0);
                CoSensorState = (State)value[2];
                CoSensorStatus = (Status)value[3];
            }
        }
    }

    /// <summary>
    /// Fifteen-byte layout: voltage and temperature as 16-bit values at 0 and 2, capacity and AHRS
    /// version bytes at 4 and 5, a charging byte at 6, then two 32-bit counters at 7 and 11.
    /// </summary>
    public class DeviceSensorMessage : SensorMessage
    {
        public DeviceSensorMessage()
        {
            SensorType = Type.Device;
        }

        public DeviceSensorMessage(Message message) : base(message)
        { }

        public UInt16 BatteryVoltage { get; set; }

        public Int16 DeviceTemp { get; set; }

        public byte BatteryCapacity { get; set; }

        public byte AhrsVersion { get; set; }

        public bool BattCharging { get; set; }

        public uint Gdl90TxCount { get; set; }

        public uint UdpTxCount { get; set; }

        public override byte[] SensorPayload
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                BatteryVoltage = BitConverter.ToUInt16(value, 0);
                DeviceTemp = BitConverter.ToInt16(value, 2);
                BatteryCapacity = value[4];
                AhrsVersion = value[5];
                // Any nonzero byte counts as charging.
                BattCharging = Convert.ToBoolean(value[6]);
                Gdl90TxCount = BitConverter.ToUInt32(value, 7);
                UdpTxCount = BitConverter.ToUInt32(value, 11);
            }
        }
    }

    /// <summary>
    /// Configuration payload of 21 bytes packed mostly into bit fields; the comments below give the
    /// bits that each property takes.
    /// </summary>
    public class TransponderConfigMessage : Message
    {
        public byte ProtocolVersion { get; set; }

        public UInt32 ICAO { get; set; }

        public UInt16 SIL { get; set; }

        public UInt16 SDA { get; set; }

        public UInt16 BaroSource { get; set; }

        public UInt16 MaxAircraftSpeed { get; set; }

        public UInt16 TestMode { get; set; }

        public bool UatCapability { get; set; }

        public bool Es1090Capability { get; set; }

        public UInt16 AircraftLengthWidth { get; set; }

        public UInt16 GpsLatOffset { get; set; }

        public UInt16 GpsLonOffset { get; set; }

        public String AircraftRegistration { get; set; }

        public UInt16 StallSpeed_cmps { get; set; }
        
        public UInt16 EmitterType { get; set; }

        public UInt16 BaudRate { get; set; }

        public bool Es1090Enabled { get; set; }

        public bool ModeCEnabled { get; set; }

        public bool ModeAEnabled { get; set; }

        public bool ModeSEnabled { get; set; }

        public UInt16 DefaultSquawk { get; set; }

        public TransponderConfigMessage(Message message) : base(message.ToArray())
        { }

        public override byte[] Payload
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                ProtocolVersion = value[0];
                // The 24-bit ICAO address is built most significant byte first from bytes 1–3: AB
                // CD EF gives 0xABCDEF.
                ICAO = value[3];
                ICAO |= (UInt32)value[2] << 8;
                ICAO |= (UInt32)value[1] << 16;
                // Byte 4 packs SIL in bits 7–6, SDA in 5–4, baro source in bit 3 and maximum speed
                // in 2–0; 0b10011010 gives SIL 2, SDA 1, BaroSource 1 and MaxAircraftSpeed 2.
                SIL = (UInt16)((value[4] & 0b11000000) >> 6);
                SDA = (UInt16)((value[4] & 0b00110000) >> 4);
                BaroSource = (UInt16)((value[4] & 0b00001000) >> 3);
                MaxAircraftSpeed = (UInt16)(value[4] & 0b00000111);
                // Byte 5 packs test mode in bits 7–6, the UAT and 1090ES capability flags in bits
                // 5 and 4, and the length/width code in the low nibble.
                TestMode = (UInt16)((value[5] & 0b11000000) >> 6);
                UatCapability = ((value[5] & 0b00100000) >> 5) > 0;
                Es1090Capability = ((value[5] & 0b00010000) >> 4) > 0;
                AircraftLengthWidth = (UInt16)(value[5] & 0b00001111);
                // Byte 6 splits into a 3-bit latitude offset and a 5-bit longitude offset.
                GpsLatOffset = (UInt16)((value[6] & 0b11100000) >> 5);
                GpsLonOffset = (UInt16)(value[6] & 0b00011111);
                // All eight registration bytes are kept, including any padding, unlike the
                // callsign in the ownship report.
                AircraftRegistration = System.Text.Encoding.ASCII.GetString(value, 7, 8);
                // Stall speed is little-endian regardless of host order: bytes 15 and 16 holding
                // 0x2C and 0x01 give 300.
                StallSpeed_cmps = value[15];
                StallSpeed_cmps |= (UInt16)(value[16] << 8);
                EmitterType = value[17];
                // Byte 18 holds the baud-rate code in its low nibble and four enable flags in bits
                // 7 to 4, in the order 1090ES, Mode S, Mode C, Mode A.
                BaudRate = (UInt16)(value[18] & 0b00001111);
                Es1090Enabled = ((value[18] & 0b10000000) > 0);
                ModeSEnabled = ((value[18] & 0b01000000) > 0);
                ModeCEnabled = ((value[18] & 0b00100000) > 0);
                ModeAEnabled = ((value[18] & 0b00010000) > 0);
                // The default squawk is also assembled low byte first, from bytes 19 and 20: 0x34
                // then 0x12 gives 0x1234.
                DefaultSquawk = value[19];
                DefaultSquawk |= (UInt16)(value[20] << 8);
            }
        }
    }

    /// <summary>
    /// Status payload of at least eight bytes: a version byte, a flag byte, then three 16-bit
    /// interrogation rates converted with Endian().
    /// </summary>
    public class TransponderStatusMessage : Message
    {
        public byte ProtocolVersion { get; set; }

        public bool ModeESEnStatus { get; set; }

        public bool ModeSEnStatus { get; set; }

        public bool ModeCEnStatus { get; set; }

        public bool ModeAEnStatus { get; set; }

        public bool IdentEnStatus { get; set; }

        public UInt16 ModeAIntRate { get; set; }

        public UInt16 ModeCIntRate { get; set; }

        public UInt16 ModeSIntRate { get; set; }

        public TransponderStatusMessage(Message message) : base (message.ToArray())
        { }

        public override byte[] Payload
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                ProtocolVersion = value[0];
                // Bits 7 to 3 of byte 1 are the enable flags for 1090ES, Mode S, Mode C, Mode A
                // and ident; the low three bits are ignored.
                ModeESEnStatus = ((value[1] & 0b10000000) > 0);
                ModeSEnStatus = ((value[1] & 0b01000000) > 0);
                ModeCEnStatus = ((value[1] & 0b00100000) > 0);
                ModeAEnStatus = ((value[1] & 0b00010000) > 0);
                IdentEnStatus = ((value[1] & 0b00001000) > 0);
                ModeAIntRate = BitConverter.ToUInt16(value, 2).Endian();
                ModeCIntRate = BitConverter.ToUInt16(value, 4).Endian();
                ModeSIntRate = BitConverter.ToUInt16(value, 6).Endian();
            }
        }
    }

    /// <summary>
    /// Builds the two-byte transponder request payload: the version byte followed by the requested
    /// message ID cast to a byte.
    /// </summary>
    public class RequestMessage : Message
    {
        public Byte Version = new byte();

        public Message.Id requestedMsgID;

        /// <summary>
        /// Without a requested ID, requestedMsgID keeps the enum's zero value, and that value is
        /// what the payload sends.
        /// </summary>
        public RequestMessage() 
        {
            MessageId = Message.Id.TransponderMessageRequest;
            Version = 0x02;
        }

        public RequestMessage(Message message) 
        {}

        public RequestMessage(Message.Id reqId) 
        {
            MessageId = Message.Id.TransponderMessageRequest;
            Version = 0x02;
            requestedMsgID = reqId;
        }

        public override byte[] Payload 
        {
            get 
            {
                return new List<byte> { Version, (byte) requestedMsgID }.ToArray();
            }
            set 
            {
                throw new NotImplementedException();
            }
        }
    }
}
