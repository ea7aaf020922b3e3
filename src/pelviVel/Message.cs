using System;
using System.Collections.Generic;

namespace Gdl90.pelviVel
{
    /// <summary>
    /// Defines a Message for specially and not publicly defined messages.
    /// </summary>
    /// <remarks>
    /// Exact structure of these messages is captured in the pelviVel Manual - GDL90V2.
    /// </remarks>
    public class Message : Gdl90.Message
    {
        /// <summary>
        /// Defines the message subtype.
        /// </summary>
        public enum Subtype : byte
        {
            Config = 1,
            Setup = 2,
            ConfigReport = 3,
            SetBaud = 4,
            LedBrightness = 5,
            AdjustFilter = 6,
            EnterGdl90Plus = 7,
            StatusReport = 8,
            TowerStatusReport = 9,
            ControlPanel = 10,
            DeviceStartup = 11,
            FilterPosition = 12,
            ProductionTestMode = 13,
            RidInfo = 14,
            MopsTestMode = 15,
            TransponderReport = 16,
            FlarmReport = 17,
            WiFiConfigReport = 18,
            WiFiConfigSetup = 19,
            BaroPressureCalibrationReport = 20,
            ProximityReport = 21,
            TransponderProvision = 22,
            Geofence = 37,
            StatsRequestStructs = 48,
            StatsGetStructs = 49,
            StatsRequestStructMembers = 50,
            StatsGetStructMembers = 51,
            StatusRequestStructMemberValue = 52,
            StatsGetStructMemberValues = 53,
            SolicitResponse = 253,
            UpdateMode = 254,
        }

        internal const int HeaderLength = 3;
        internal virtual byte MessageVersion { get; }
        internal const int pelviVelSignature = 0x41;    // pelviVel suubtype
        public byte Signature { get; set; }
        public Subtype MessageSubtype { get; set; }
        public byte Version { get; set; }
        public virtual byte[] pelviVelPayload { get; set; }     // Unique by subtype and version

        public Message()
        {
            MessageId = Gdl90.Message.Id.pelviVel;
            Signature = pelviVelSignature;
        }

        public Message(Gdl90.Message message) : base(message.ToArray())
        {
            // no further initialation here as the passed message is all payload (after ID) and concrete classes will resolve as they do.
        }

        public override byte[] Payload
        {
            get
            {
                var p = new List<byte>() { Signature, (byte)MessageSubtype, Version };
                p.AddRange(pelviVelPayload);
                return p.ToArray();
            }
            set
            {
                Signature = value[0];
                MessageSubtype = (Subtype)value[1];
                Version = value[2];
                pelviVelPayload = value.SubArray(HeaderLength, value.Length - HeaderLength);
            }
        }
    }
}
