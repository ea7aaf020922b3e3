/*
 * Decodes a received Wi-Fi configuration report from fixed offsets: MAC at 0–5, SSID at 6–38,
 * passphrase at 39–102 and power at 103. A payload needs at least 104 bytes.
 */
using System;
using System.Text;

namespace Gdl90.pelviVel
{
    public class WifiConfigReportMessage : Message
    {
        internal override byte MessageVersion { get { return 1; } }
        
        public byte[] MacAddress { get; set; }
        public string Ssid { get; set; }
        public string Passphrase { get; set; }
        public byte Power { get; set; }

        public WifiConfigReportMessage() {
            MessageSubtype = Subtype.WiFiConfigReport;
            Version = MessageVersion;
        }

        public WifiConfigReportMessage(Message message)
            : base(message) {}

        public override byte[] pelviVelPayload
        {
            set
            {
                MacAddress = value.SubArray(0, 6);
                // Fields are decoded at their full width, so NUL padding stays inside Ssid and
                // Passphrase. Encoding.ASCII turns bytes above 0x7F, such as 0xFF filler, into
                // '?'.
                Ssid = Encoding.ASCII.GetString(value, 6, 33);
                Passphrase = Encoding.ASCII.GetString(value, 39, 64);
                Power = value[103];
            }
        }
    }
}
