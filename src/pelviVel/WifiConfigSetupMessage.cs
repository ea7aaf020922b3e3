/*
 * Builds a Wi-Fi configuration payload of fixed-width fields. In order these are the MAC address
 * (6 bytes), SSID (33), passphrase (64), power (1) and config type (1), which gives 105 bytes when
 * the MAC has 6 bytes. A null string field is sent as 0xFF filler instead of text. The
 * parameterless constructor starts every field in that filler state, so callers set only the
 * fields they want to change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Gdl90.pelviVel
{
    public class WifiConfigSetupMessage : Message
    {
        internal override byte MessageVersion { get { return 1; } }

        public byte[] MacAddress { get; set; }
        public string Ssid { get; set; }
        public string Passphrase { get; set; }
        public byte Power { get; set; }

        public enum ConfigType : byte
        {
            Temporary = 0,
            Presistent = 1,
            Reset = 254
        }
        /// <summary>
        /// Sent as the final payload byte.
        /// </summary>
        public ConfigType Type { get; set; }

        public WifiConfigSetupMessage() {
            MessageSubtype = Subtype.WiFiConfigSetup;
            Version = MessageVersion;
            Invalidate();
        }

        /// <summary>
        /// Sets every field to its filler form: MAC and power as 0xFF, null strings (later sent as
        /// 0xFF bytes), and a Temporary config type. Only the parameterless constructor calls this.
        /// </summary>
        private void Invalidate()
        {
            MacAddress  =   Enumerable.Repeat((byte)0xff, 6).ToArray();
            Ssid = null;
            Passphrase = null;
            Power = 0xff;
            Type = ConfigType.Temporary;
        }
        
        public WifiConfigSetupMessage(Message message)
            : base(message) {}

        public override byte[] pelviVelPayload {
            get {
                List<byte> bytes = new List<byte>();
                // MacAddress is appended as is. Offsets of later fields are right only when it
                // holds 6 bytes.
                bytes.AddRange(this.MacAddress);
                // The limit is 32 so that padding to 33 always leaves at least one '\0'
                // terminator. Example: a 32-character SSID is sent as 32 bytes plus one zero.
                if (this.Ssid?.Length > 32)
                    throw new InsufficientMemoryException("Maximum SSID length of 32 characters.");
                if (this.Ssid != null) {
                    bytes.AddRange(Encoding.ASCII.GetBytes(this.Ssid.PadRight(33, '\0')));
                }
                else
                    bytes.AddRange(Enumerable.Repeat((byte)0xff, 33));
                // The limit is 63 so that padding to 64 always leaves at least one '\0'
                // terminator.
                if (this.Passphrase?.Length > 63)
                    throw new InsufficientMemoryException("Maximum passphrase length of 63 characters.");
                if (this.Passphrase != null) {
                    // Encoding.ASCII maps each character to one byte, with '?' for non-ASCII
                    // characters, so the field is always 64 bytes.
                    bytes.AddRange(Encoding.ASCII.GetBytes(this.Passphrase.PadRight(64, '\0')));
                }
                else
                    bytes.AddRange(Enumerable.Repeat((byte)0xff, 64));
                bytes.Add(Power);
                bytes.Add((byte)Type);
                return bytes.ToArray();
            }
        }
    }
}
