using System;
using System.Collections.Generic;

namespace Gdl90
{
    public class TrackTurnHeadingSpeedMessage : Message
    {
        public byte Version;                    // Version number of this report

        public bool rollAngleStatus;
        public Int16 rollAngle;                 // D — Roll Angle is in use

        public bool trueTrackAngleStatus;
        public Int16 trueTrackAngle;            // E — True Track Angle is in use

        public bool groundSpeedStatus;
        public UInt16 groundSpeed;              // F — Ground Speed is in use

        public bool trackAngleRateStatus;
        public Int16 trackAngleRate;            // G — Track Angle Rate is in use

        public bool trueAirspeedStatus;
        public UInt16 trueAirspeed;             // H — True Airspeed is in use

        public bool magneticHeadingStatus;
        public Int16 magneticHeading;           // I — Magnetic Heading is in use

        public bool indicatedAirspeedStatus;
        public UInt16 indicatedAirspeed;        // J — Indicated Airspeed is in use

        public bool machStatus;
        public UInt16 mach;                     // K — Mach value is in use

        public bool baroAltRateStatus;
        public Int16 baroAltRate;               // L — Barometric Altitude Rate is in use

        public bool inertialVertVelStatus;
        public Int16 inertialVertVel;           // M — Inertial Vertical Velocity is in use


        public TrackTurnHeadingSpeedMessage()
        {
            MessageId = Id.TrackTurnHeadingSpeed;
            Version = 0x01;
        }

        public TrackTurnHeadingSpeedMessage(Message message)
        {
        }

        public override byte[] Payload
        {
            get
            {
                var l = new List<byte>() { Version };
                byte b;

                // Status Field 1
                b = 0;
                if (rollAngleStatus) b = 0x80;
                if (trueTrackAngleStatus) b |= 0x40;
                if (groundSpeedStatus) b |= 0x20;
                if (trackAngleRateStatus) b |= 0x10;
                if (trueAirspeedStatus) b |= 0x08;
                if (magneticHeadingStatus) b |= 0x04;
                if (indicatedAirspeedStatus) b |= 0x02;
                if (machStatus) b |= 0x01;
                l.Add(b);

                // Status Field 2
                b = 0;
                if (baroAltRateStatus) b |= 0x80;
                if (inertialVertVelStatus) b |= 0x40;
                l.Add(b);

                l.AddRange(BitConverter.GetBytes(rollAngle.Endian()));
                l.AddRange(BitConverter.GetBytes(trueTrackAngle.Endian()));
                l.AddRange(BitConverter.GetBytes(groundSpeed.Endian()));
                l.AddRange(BitConverter.GetBytes(trackAngleRate.Endian()));
                l.AddRange(BitConverter.GetBytes(trueAirspeed.Endian()));
                l.AddRange(BitConverter.GetBytes(magneticHeading.Endian()));
                l.AddRange(BitConverter.GetBytes(indicatedAirspeed.Endian()));
                l.AddRange(BitConverter.GetBytes(mach.Endian()));
                l.AddRange(BitConverter.GetBytes(baroAltRate.Endian()));
                l.AddRange(BitConverter.GetBytes(inertialVertVel.Endian()));
                

                return l.ToArray();
            }
        }
    }
}
