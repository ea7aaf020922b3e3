/*
 * Converts a Mode 5 transponder configuration between configData and a byte payload. The getter
 * packs the fields in a fixed order, mostly least significant byte first with several bit-packed
 * bytes, and always emits the 45-byte version 2 layout. The setter walks the same layout with a
 * running index and fills configData back. How much it decodes depends on Version: below 1
 * nothing, from 1 the first 38 bytes, and from 2 the last 7 as well. Validity flags and the 0xFF
 * filler bytes are written but skipped on decode, so decoding leaves those untouched.
 */
using Gdl90.Bitfields;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Gdl90.Mode5
{
    public class Mode5ConfigMessage : Message
    {
        // specific class definition
        public MODE5_CONFIG_DATA configData = new MODE5_CONFIG_DATA();

        /// <summary>
        /// A new message uses version 2, so the getter's 45-byte layout and the setter's full
        /// decode both apply to it.
        /// </summary>
        public Mode5ConfigMessage()
            : base()
        {
            // Set the message specific items
            base.MessageId = Id.Mode5_Transponder_Config;
            base.Version = 2;
        }

        public Mode5ConfigMessage(Message message)
            : base(message)
        {

        }

        override public Byte[] mode5Payload
        {
            get
            {
                Byte data;

                // The payload starts with the ICAO address. It is the one field sent most
                // significant byte first, and only its low 24 bits are kept.
                List<byte> payload = new List<byte>();

                // ICAO address
                payload.Add((Byte)((configData.icaoAddress >> 16) & 0xFF)); // MSB
                payload.Add((Byte)((configData.icaoAddress >> 8) & 0xFF));
                payload.Add((Byte)((configData.icaoAddress & 0xFF))); // LSB

                // Sensitivity level (SIL), Sensor Integrity (SDA)
                data = 0;
                // This byte packs SIL into bits 6–7, SDA into bits 4–5, the external baro flag
                // into bit 3 and max speed into bits 0–2. Each value is masked, so an oversized
                // one cannot spill into its neighbours.
                data |= (Byte)((configData.sil & 3) << 6);
                data |= (Byte)((configData.sda & 3) << 4);
                data |= (Byte)(configData.baroAltSourceExternal? 8 : 0);
                data |= (Byte)(configData.maxAircraftSpeed & 7);
                payload.Add(data);

                // Antenna Offset, Aircraft Length/Width
                data = (Byte)((configData.testMode & 3) << 6);
                // This byte holds test mode in bits 6–7, UAT-in in bit 5, 1090ES-in in bit 4 and
                // the length/width code in bits 0–3.
                data |= (Byte)(configData.uatInCapability ? (1 << 5) : 0);
                data |= (Byte)(configData.es1090InCapability ? (1 << 4) : 0);
                data |= (Byte)((configData.aircraftLengthWidth) & 0x0F);
                payload.Add(data);

                // Test-Mode, GPS Antenna Offset
                data = 0;
                // This byte holds the latitude offset in bits 5–7 and the longitude offset in bits
                // 0–4.
                data |= (Byte)((configData.gpsLatOffset & 7) << 5);
                data |= (Byte)((configData.gpsLonOffset & 0x1f));
                payload.Add(data);

                // Aircraft Registration

                byte[] acReg = new byte[] { 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20 };
                // Registration always takes 8 bytes: shorter strings are right-padded with spaces,
                // longer ones are cut to 8 characters, and a null string throws. ASCII encoding
                // yields one byte per character, so the first strlen encoded bytes match the first
                // strlen characters. Non-ASCII characters become '?'.
                var strlen = Math.Min(configData.aircraftRegistration.Length, 8);
                Array.Copy(Encoding.ASCII.GetBytes(configData.aircraftRegistration.ToCharArray()), acReg, strlen);
                payload.AddRange(acReg);

                // Stall Speed
                // Convert knots to Meters/Second to value in cm/s.
                ushort stallspeed = (ushort)((configData.stallSpeed_kn * 0.51444) * 100);

                // Knots times 0.51444 gives m/s, and times 100 gives cm/s, truncated by the cast.
                // For example, 60 kn becomes 3086.64 and is sent as 3086.
                payload.Add((byte)((stallspeed & 0xFF)));       // LSB
                payload.Add((byte)((stallspeed >> 8) & 0xFF));  // MSB

                // Unit Aircraft Emitter Type
                payload.Add(configData.emitterType);

                // Mode Enable Flags
                data = (Byte)(configData.defaultMode5EnableStates.modeESEnabled ? 0x80 : 0);
                // The enable flags occupy bits 7 down to 4 (ES, S, C, 3A), and bits 0–3 are zero.
                data |= (Byte)(configData.defaultMode5EnableStates.modeSEnabled ? 0x40 : 0);
                data |= (Byte)(configData.defaultMode5EnableStates.modeCEnabled ? 0x20 : 0);
                data |= (Byte)(configData.defaultMode5EnableStates.mode3AEnabled ? 0x10 : 0);
                payload.Add(data);

                // Mod-3A Code
                payload.Add((Byte)(configData.defaultMode3Code & 0xFF));      // LSB
                payload.Add((Byte)((configData.defaultMode3Code >> 8) & 0xFF)); // MSB

                // Data validity
                uint data32 = configData.validityFlags.ToUInt32();
                // Validity flags go out as four bytes, least significant first, taken from
                // ToUInt32. The setter skips them.
                payload.Add((Byte)(data32 & 0xFF));
                payload.Add((Byte)(data32 >> 8 & 0xFF));
                payload.Add((Byte)(data32 >> 16 & 0xFF));
                payload.Add((Byte)(data32 >> 24 & 0xFF));

                // Mode-5 transmit Antenna attenuation (reserved - fill with FF)
                payload.Add(0xFF);
                // The 16-bit Mode 5 attenuation value follows one 0xFF filler byte. The setter
                // steps over that byte before reading the value.
                payload.Add((byte)(configData.txAttenValue & 0xFF));
                payload.Add((byte)((configData.txAttenValue >> 8) & 0xFF));

                // Mode-S transmit Antenna attenuation (reserved - fill with FF)
                payload.Add(0xFF);
                payload.Add(0xFF);

                // Mode5 L1 PIN
                payload.Add((Byte)(configData.defaultPINCode & 0xFF));      // LSB
                payload.Add((Byte)((configData.defaultPINCode >> 8) & 0xFF)); // MSB

                // Mode5 L2C National Origin Code           
                payload.Add((Byte)(configData.defaultNationalOriginCode & 0xFF));      // LSB
                payload.Add((Byte)((configData.defaultNationalOriginCode >> 8) & 0xFF)); // MSB

                // L type selection, and Mode-3 and Other X Bit Settings                
                data = (Byte)((configData.defaultControlMode & 0x03) << 6);
                // The control-mode code sits in bits 6–7. Bits 5 down to 0 hold the mode 1, mode
                // 2, L1, Mode 3 X bit, other X bit and L2 flags.
                data |= (Byte)(configData.defaultMode5EnableStates.mode1Enabled ? 0x20 : 0);
                data |= (Byte)(configData.defaultMode5EnableStates.mode2Enabled ? 0x10 : 0);
                data |= (Byte)(configData.defaultMode5EnableStates.mode5L1Enabled ? 8 : 0);
                data |= (Byte)(configData.defaultMode3XBit ? 4 : 0);
                data |= (Byte)(configData.defaultOtherXBit ? 2 : 0);
                data |= (Byte)(configData.defaultMode5EnableStates.mode5L2Enabled ? 1 : 0);
                payload.Add(data);

                // Mode1 Code
                payload.Add((Byte)(configData.defaultMode1Code & 0xFF));      // LSB
                payload.Add((Byte)((configData.defaultMode1Code >> 8) & 0xFF)); // MSB

                // Mode2 Code
                payload.Add((Byte)(configData.defaultMode2Code & 0xFF));      // LSB
                payload.Add((Byte)((configData.defaultMode2Code >> 8) & 0xFF)); // MSB

                // All new stuff as of version 2
                payload.Add(configData.mode5L2BEmitterCode);
                // The version 2 fields are appended regardless of Version, giving 45 bytes in all.
                payload.Add(configData.mode5L2BUncompensatedLatency);
                payload.Add((Byte)(configData.link16JTIDSUnitNumber & 0xFF));      // LSB
                payload.Add((Byte)((configData.link16JTIDSUnitNumber >> 8) & 0xFF)); // MSB
                // Only the low three bytes of the unit reference number are sent, so values above
                // 0xFFFFFF lose their top byte.
                uint uint32 = configData.unitReferenceNumber;
                payload.Add((Byte)(uint32 & 0xFF));
                payload.Add((Byte)(uint32 >> 8 & 0xFF));
                payload.Add((Byte)(uint32 >> 16 & 0xFF));
                return payload.ToArray();
            }
            set
            {
                // Decoding advances index by each field's width, in the same order the getter
                // writes. A payload shorter than 38 bytes (45 when Version is 2 or more) throws
                // IndexOutOfRangeException part way through, leaving configData partly updated.
                int index = 0;
                {
                    // With a Version below 1, nothing is decoded and configData keeps its previous
                    // values.
                    if (Version >= 1)
                    {
                        // ICAO
                        uint uint32 = 0;
                        // The ICAO address is rebuilt most significant byte first, mirroring the
                        // getter.
                        uint32 = (uint)(value[index]) << 16;
                        ++index;
                        uint32 |= (uint)(value[index]) << 8;
                        ++index;
                        uint32 |= (uint)(value[index]);
                        ++index;
                        configData.icaoAddress = uint32;

                        // Sensitivity level (SIL), Sensor Integrity (SDA)
                        configData.sda = (Byte)(value[index] >> 4 & 3);
                        // Unpacks the byte the getter builds from SIL, SDA, the baro flag and max
                        // speed, using the same bit positions.
                        configData.sil = (Byte)(value[index] >> 6 & 3);
                        configData.baroAltSourceExternal = ((value[index] & 8) > 0);
                        configData.maxAircraftSpeed = (Byte)(value[index] & 7);
                        ++index;

                        // Antenna Offset, Aircraft Length/Width
                        configData.aircraftLengthWidth = (Byte)(value[index] & 0x0F);
                        configData.es1090InCapability = ((value[index] >> 4 & 1) > 0);
                        configData.uatInCapability = ((value[index] >> 5 & 1) > 0);
                        configData.testMode = (Byte)((value[index]) >> 6 & 3);
                        ++index;

                        // GPS Antenna Offset
                        configData.gpsLonOffset = (Byte)(value[index] & 0x1F);
                        configData.gpsLatOffset = (Byte)(value[index] >> 5 & 7);
                        ++index;

                        // Aircraft Registration
                        configData.aircraftRegistration = Encoding.ASCII.GetString(value, index, 8);

                        // All 8 bytes are decoded, so the getter's space padding stays in the
                        // string, and non-ASCII bytes decode to '?'.
                        index += 8;

                        // Stall Speed
                        ushort u16 = value[index];  // LSB first
                        ++index;
                        u16 |= (ushort)(value[index] << 8);
                        // The stall-speed conversion that follows divides cm/s by 51.444, which
                        // combines the /100 and /0.51444 steps. Rounding recovers the knots lost
                        // to truncation: 3086 / 51.444 ≈ 59.99, stored as 60.
                        ++index;
                        // Convert cm/s to Meters per second, then to knots.
                        configData.stallSpeed_kn = (ushort)Math.Round((u16 / 51.444));


                        // Unit Aircraft Emitter Type
                        configData.emitterType = value[index];
                        ++index;

                        // Mode Enable Flags
                        configData.defaultMode5EnableStates.mode3AEnabled = ((value[index] >> 4 & 1) > 0);
                        configData.defaultMode5EnableStates.modeCEnabled = ((value[index] >> 5 & 1) > 0);
                        configData.defaultMode5EnableStates.modeSEnabled = ((value[index] >> 6 & 1) > 0);
                        configData.defaultMode5EnableStates.modeESEnabled = ((value[index] >> 7 & 1) > 0);
                        ++index;

                        // Mod-3A Code
                        u16 = value[index];  // LSB first
                        ++index;
                        u16 |= (ushort)(value[index] << 8);
                        ++index;
                        configData.defaultMode3Code = u16;

                        // Data validity
                        //      Skip, can't SET this!  The run-time sw computes it
                        index += 4;

                        // Mode-5 transmit Antenna attenuation (reserved - fill with FF)
                        index++;
                        // The four validity bytes and one filler byte have been skipped, so
                        // decoding does not change validityFlags. The attenuation value is read
                        // least significant byte first.
                        u16 = value[index];  // LSB first
                        ++index;
                        u16 |= (ushort)(value[index] << 8);
                        ++index;
                        configData.txAttenValue = u16;

                        // Mode-S transmit Antenna attenuation (reserved - fill with FF)                
                        index += 2;

                        // Mode5 L1 PIN
                        u16 = value[index];  // LSB first
                        ++index;
                        u16 |= (ushort)(value[index] << 8);
                        ++index;
                        configData.defaultPINCode = u16;

                        // Mode5 L2C National Origin Code
                        u16 = value[index];  // LSB first
                        ++index;
                        u16 |= (ushort)(value[index] << 8);
                        ++index;
                        configData.defaultNationalOriginCode = u16;

                        // L type selection, and Mode-3 and Other X Bit Settings
                        configData.defaultMode5EnableStates.mode5L2Enabled = ((value[index] & 1) > 0);
                        configData.defaultOtherXBit = ((value[index] >> 1 & 1) > 0);
                        configData.defaultMode3XBit = ((value[index] >> 2 & 1) > 0);
                        configData.defaultMode5EnableStates.mode5L1Enabled = ((value[index] >> 3 & 1) > 0);
                        configData.defaultMode5EnableStates.mode2Enabled = ((value[index] >> 4 & 1) > 0);
                        configData.defaultMode5EnableStates.mode1Enabled = ((value[index] >> 5 & 1) > 0);
                        configData.defaultControlMode = (Byte)((value[index] >> 6) & 0x03);
                        ++index;

                        // Mode1 Code
                        u16 = value[index];  // LSB first
                        ++index;
                        u16 |= (ushort)(value[index] << 8);
                        ++index;
                        configData.defaultMode1Code = u16;

                        // Mode2 Code
                        u16 = value[index];  // LSB first
                        ++index;
                        u16 |= (ushort)(value[index] << 8);
                        ++index;
                        configData.defaultMode2Code = u16;

                        // These seven bytes are read only when Version is 2 or more. Otherwise the
                        // version 2 fields keep their earlier values.
                        if (Version >= 2)   // All new stuff as of version 2
                        {
                            configData.mode5L2BEmitterCode = value[index];
                            ++index;

                            configData.mode5L2BUncompensatedLatency = value[index];
                            ++index;

                            u16 = value[index];  // LSB first
                            ++index;
                            u16 |= (ushort)(value[index] << 8);
                            ++index;
                            configData.link16JTIDSUnitNumber = u16;

                            // The unit reference number is rebuilt from three bytes, so its top
                            // byte ends up zero.
                            uint u32 = value[index];  // LSB first
                            ++index;
                            u32 |= (uint)(value[index] << 8);
                            ++index;
                            u32 |= (uint)(value[index] << 16);
                            ++index;
                            configData.unitReferenceNumber = u32;
                        }
                    }
                }
            }
        }
    }
}
