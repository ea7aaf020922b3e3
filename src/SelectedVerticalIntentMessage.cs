using System;
using System.Collections.Generic;

namespace Gdl90
{
    public class SelectedVerticalIntentMessage : Message
    {
        public enum TargetAltitudeType : byte
        {
            Unknown = 0,
            Aircraft = 1,
            MCPFCU = 2,
            FMS = 3
        }
        public byte Version;                    // Version number of this report

        public bool mcpFcuSelectedAltStatus;
        public UInt16 mcpFcuSelectedAlt;        // Mode Control Panel selected altitude in feet

        public bool fmsSelectedAltStatus;
        public UInt16 fmsSelectedAlt;           // FMS selected altitude in feet

        public bool baroPressureSettingStatus;  // Barometric Pressure Setting is in use.
        public UInt16 baroPressureSetting;      // Barometric pressure setting of the system in use, in millibars. Value ((Barometric pressure [mbar] – 800) * 10) with values less than 0 and more than 1200 not allowed

        public bool mcpFcuModeBitsStatus;
        public byte mcpFcuVnavMode;             // Mode Control Panel VNAV mode switch (VNAV engaged) is engaged
        public byte mcpFcuAltHoldMode;          // Mode Control Panel Altitude Hold is engaged
        public byte mcpFcuApproachMode;         // Mode Control Panel Approach Mode (VNAV or LNAV) is engaged

        public bool targetAltBitsStatus;
        public TargetAltitudeType targetAltBits;// This field is used with Target Altitude (see below) to indicate the source and type of Target Altitude. Source of selected targeted altitude is transmitted in bits 1 and 2. Source and type of selected targeted altitude can be interpreted as follows:
                                                //     00: Unknown
                                                //     01: Targeted Altitude from Aircraft
                                                //     10: MCP/FCU Selected Altitude
                                                //     11: FMS Selected Altitude

        public SelectedVerticalIntentMessage()
        {
            MessageId = Id.SelectedVerticalIntent;
            Version = 0x01;
        }

        public SelectedVerticalIntentMessage(Message message)
        {
        }

        public override byte[] Payload
        {
            get
            {
                var l = new List<byte>() { Version };
                byte b = 0;

                // Status Field 1
                if (mcpFcuSelectedAltStatus) b = 0x80; // Mode Control Panel Selected Altitude is in use.
                if (fmsSelectedAltStatus) b |= 0x40; // FMS Selected Altitude is in use.
                if (baroPressureSettingStatus) b |= 0x20; // Barometric Pressure Setting is in use.
                l.Add(b);
                l.AddRange(BitConverter.GetBytes(mcpFcuSelectedAlt.Endian()));
                l.AddRange(BitConverter.GetBytes(fmsSelectedAlt.Endian()));
                l.AddRange(BitConverter.GetBytes(baroPressureSetting.Endian()));

                // Status Field 2
                b = 0;
                if (mcpFcuModeBitsStatus)
                {
                    b = 0x80; // MCP/FCU Mode is in use.
                    if (Convert.ToBoolean(mcpFcuVnavMode)) b |= 0x40; // Mode Control Panel VNAV mode switch (VNAV engaged) is engaged
                    if (Convert.ToBoolean(mcpFcuAltHoldMode)) b |= 0x20; // Mode Control Panel Altitude Hold is engaged
                    if (Convert.ToBoolean(mcpFcuApproachMode)) b |= 0x10; // Mode Control Panel Approach Mode (VNAV or LNAV) is engaged
                }
                if (targetAltBitsStatus)
                {
                    b |= 0x08; // Target Altitude Bits is available
                    if (targetAltBits == TargetAltitudeType.Aircraft) b |= 0x02; // Targeted Altitude from Aircraft
                    else if (targetAltBits == TargetAltitudeType.MCPFCU) b |= 0x04; // MCP/FCU Selected Altitude
                    else if (targetAltBits == TargetAltitudeType.FMS) b |= 0x06; // FMS Selected Altitude
                }
                l.Add(b);

                return l.ToArray();
            }
        }
    }
}
