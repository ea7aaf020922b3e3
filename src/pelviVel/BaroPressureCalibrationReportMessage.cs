/*
 * Reads a barometric calibration report from its payload bytes into typed properties; the message
 * is only decoded, with no encoding getter.
 */
using System;

namespace Gdl90.pelviVel
{
    public class BaroPressureCalibrationReportMessage : Message
    {
        internal override byte MessageVersion { get { return 1; } }
        
        public Int32 BaroSensorAltitude { get; set; }
        public Int32 BaroCalibrationOffset { get; set; }
        public Int32 LastSniffedAltitude { get; set; }
        public byte SniffedAltitudeAge { get; set; }
        public Boolean SniffedAltitudeValid { get; set; }
             
        public BaroPressureCalibrationReportMessage() {
            this.MessageSubtype = Subtype.BaroPressureCalibrationReport;
            // MessageVersion is fixed at 1 for this report.
            this.Version = this.MessageVersion;
        }

        public BaroPressureCalibrationReportMessage(Message message)
            : base(message) {}

        public override byte[] pelviVelPayload
        {
            // Expects at least 14 bytes: three 32-bit integers at offsets 0, 4 and 8 in host byte
            // order, the age byte at 12, and the valid flag at 13, where any nonzero byte means
            // true.
            set {
                this.BaroSensorAltitude         = BitConverter.ToInt32(value, 0);
                this.BaroCalibrationOffset      = BitConverter.ToInt32(value, 4);
                this.LastSniffedAltitude        = BitConverter.ToInt32(value, 8);
                this.SniffedAltitudeAge         = value[12];
                this.SniffedAltitudeValid       = Convert.ToBoolean(value[13]);
            }
        }
    }
}
