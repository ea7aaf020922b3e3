/*
 * Decodes a status report payload into satellite count, fix and flight plan id.
 */
using System;
using System.Text;

namespace Gdl90.pelviVel
{
    public class StatusReportMessage : Message
    {
        internal override byte MessageVersion { get { return 1; } }

        public byte GpsSvInUse { get; set; }
        public byte GpsFix { get; set; }
        public string FlightPlanId { get; set; }    

        public StatusReportMessage() {
            MessageSubtype = Subtype.StatusReport;
            Version = MessageVersion;
        }

        public StatusReportMessage(Message message)
            : base(message) {}

        public override byte[] pelviVelPayload {
            set {
                // Reads only selected offsets and skips the rest, so the payload must be at least
                // 40 bytes long.
                GpsSvInUse = value[2];
                GpsFix = value[4];
                // Takes exactly eight bytes, 32 through 39, as ASCII; padding bytes stay in the
                // string.
                FlightPlanId = Encoding.ASCII.GetString(value, 32, 8);
            }
        }
    }
}
