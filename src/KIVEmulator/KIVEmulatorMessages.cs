/*
 * Defines emulator-specific messages, each a Message subclass that sets its sub id in its
 * parameterless constructor and overrides kivEmulatorPayload in one direction only. The set and
 * control messages override only the getter, which packs their data field into bytes. The get and
 * status messages override only the setter, which unpacks a received byte array into their data
 * instance. Multi-byte values are little-endian, lowest byte first, and flag bytes give each
 * boolean a fixed bit. The control and status classes share one bit layout, so each reads what the
 * other writes. The setters index the array directly, so a payload that is too short throws
 * IndexOutOfRangeException.
 */
using Gdl90.Bitfields;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gdl90.KIVEmulator
{
    /// <summary>
    /// Used to set the emulator transec 
    /// set configuration parameters in the emulator
    /// </summary>
    public class KIVEmulatorTransecSetConfigMessage : Message
    {
        /// <summary>
        /// Read by the payload getter at the moment the payload is requested, so its fields must be
        /// filled in before the message is serialized.
        /// </summary>
        public KIVEmulatorTransecSetData data;

        /// <summary>
        /// Build an empty emulator transec set message
        /// Used in producing the bytes of the message
        /// </summary>
        public KIVEmulatorTransecSetConfigMessage()
        {
            // Only the parameterless constructor sets the sub id and version; the constructor that
            // takes a Message assigns neither itself.
            this.MessageSubId = Message.SubId.kivEmulatorTransecSetConfig;
            this.Version = 2; // Force message version to 2
        }

        /// <summary>
        /// Build an emulator transec set message from an existing message
        /// 
        /// Usage:
        ///     KIVEmulatorTransecSetConfigMessage config = new KIVEmulatorTransecSetConfigMessage(message); 
        /// </summary>
        /// <param name="message">The raw Message</param>
        public KIVEmulatorTransecSetConfigMessage(Message message) : base(message) { }

        /// <summary>
        /// Packs five bytes: a flag byte, the CVI low byte first and then its high byte, and
        /// finally the two delays at one byte each.
        /// </summary>
        public override byte[] kivEmulatorPayload
        {
            get
            {                
                List<byte> list = new List<byte>();
                
                byte b0 = 0x00;
                // Only bit 0 of the first byte is used, and bits 1 to 7 are always sent as zero.
                b0 |= (byte)(data.fixedCVIControl ? 0x01 : 0x00);
                list.Add(b0);

                // Little-endian split: a fixedCVI of 0x1234 is sent as 0x34 then 0x12, and the
                // byte casts keep only the low eight bits of each shifted value.
                list.Add((byte)(data.fixedCVI & 0xFF));
                list.Add((byte)(data.fixedCVI >> 8));
                // Each delay is added as a single byte, so the delay values are limited to 0
                // through 255.
                list.Add(data.pgResponseDelay_us);
                list.Add(data.idDataResponseDelay_us);

                return list.ToArray();
            }
        }
    }

    /// <summary>
    /// Used to get the emulator transec 
    /// set configuration parameters in the emulator
    /// </summary>
    public class KIVEmulatorTransecGetConfigMessage : Message
    {
        /// <summary>
        /// Created up front so the payload setter has an instance to write into; each decode
        /// overwrites all eleven of its fields.
        /// </summary>
        public KIVEmulatorTransecGetData data = new KIVEmulatorTransecGetData();

        /// <summary>
        /// Build an empty emulator transec get message
        /// Used in producing the bytes of the message
        /// </summary>
        public KIVEmulatorTransecGetConfigMessage()
        {
            this.MessageSubId = Message.SubId.kivEmulatorTransecGetConfig;
        }

        /// <summary>
        /// Build an emulator transec get message from an existing message
        /// Used in parsing the bytes of the message
        /// 
        /// Usage:
        ///     KIVEmulatorTransecGetConfigMessage config = new KIVEmulatorTransecGetConfigMessage(message); 
        /// </summary>
        /// <param name="message">The raw Message</param>
        public KIVEmulatorTransecGetConfigMessage(Message message) : base(message) { }

        /// <summary>
        /// Unpacks a 14-byte payload at fixed offsets. A shorter array throws
        /// IndexOutOfRangeException partway through, after the earlier fields have already been
        /// written, which leaves data partly updated.
        /// </summary>
        public override byte[] kivEmulatorPayload
        {
            set
            {
                this.data.year = value[0];
                // Low byte first: bytes 0x6D then 0x01 give day 0x016D = 365.
                this.data.day = Convert.ToUInt16(value[1] | (Convert.ToUInt16(value[2]) << 8));
                this.data.hour = value[3];
                this.data.minute = value[4];
                this.data.second = value[5];
                this.data.tenths = value[6];
                this.data.hundredths = value[7];
                // The CVI uses the same two-byte little-endian layout that the transec set message
                // writes for fixedCVI.
                this.data.cvi = Convert.ToUInt16(value[8] | (Convert.ToUInt16(value[9]) << 8));
                // The last four fields take one byte each, and any bytes after index 13 are
                // ignored.
                this.data.interrogationStagger = value[10];
                this.data.interrogationSpreadingIndex = value[11];
                this.data.reportStagger = value[12];
                this.data.reportSpreadingIndex = value[13];
            }
        }
    }

    /// <summary>
    /// Used to set the emulator crypto 
    /// status in the emulator
    /// </summary>
    public class KIVEmulatorCryptoStatusControlMessage : Message
    {
        /// <summary>
        /// Read by the payload getter when the payload is requested, so every flag must be set
        /// before the message is serialized.
        /// </summary>
        public KIVEmulatorCryptoStatusData data;

        /// <summary>
        /// Build an empty kiv crypto status message
        /// Used in producing the bytes of the message
        /// </summary>
        public KIVEmulatorCryptoStatusControlMessage()
        {
            this.MessageSubId = Message.SubId.kivEmulatorCryptoStatusControl;
        }

        /// <summary>
        /// Build a kiv crypto status message from an existing message
        /// Not used since this message is not received
        /// </summary>
        /// <param name="message">The raw Message</param>
        public KIVEmulatorCryptoStatusControlMessage(Message message) : base(message) { }

        /// <summary>
        /// Packs 27 flags into four bytes. The bit layout matches the decoder in
        /// KIVEmulatorCryptoStatusMessage, so a payload built here decodes there to the same flags.
        /// </summary>
        public override byte[] kivEmulatorPayload
        {
            get
            {                
                List<byte> list = new List<byte>();
                // A single scratch byte is reused and reset to zero before each group, so no bit
                // carries over into the next byte.
                byte b0;
                
                b0 = 0;
                // Only bits 2 to 0 of the first byte carry flags, and bits 7 to 3 are always zero;
                // with emulatorMode and timeSource set, this byte is 0x05.
                b0 |= (byte)(data.emulatorMode ? 0x04 : 0x00);
                b0 |= (byte)(data.clockPowerLoss ? 0x02 : 0x00);
                b0 |= (byte)(data.timeSource ? 0x01 : 0x00);
                list.Add(b0);

                b0 = 0;
                // The second, third and fourth bytes use all eight bits, from 0x80 down to 0x01;
                // with only batteryLow and powerRegFail set, the second byte is 0x11.
                b0 |= (byte)(data.rtcFail ? 0x80 : 0x00);
                b0 |= (byte)(data.zeroizeDetected ? 0x40 : 0x00);
                b0 |= (byte)(data.tamperDetected ? 0x20 : 0x00);
                b0 |= (byte)(data.batteryLow ? 0x10 : 0x00);
                b0 |= (byte)(data.cryptoFail ? 0x08 : 0x00);
                b0 |= (byte)(data.cryptoToHostFail ? 0x04 : 0x00);
                b0 |= (byte)(data.hostToCryptoFail ? 0x02 : 0x00);
                b0 |= (byte)(data.powerRegFail ? 0x01 : 0x00);
                list.Add(b0);

                b0 = 0;
                b0 |= (byte)(data.m4CodeWindowActive ? 0x80 : 0x00);
                b0 |= (byte)(data.m4CodeWindowEnabled ? 0x40 : 0x00);
                b0 |= (byte)(data.maintRequired ? 0x20 : 0x00);
                b0 |= (byte)(data.lastIBITPassed ? 0x10 : 0x00);
                b0 |= (byte)(data.unavailable ? 0x08 : 0x00);
                b0 |= (byte)(data.emulatorHoldOff ? 0x04 : 0x00);
                b0 |= (byte)(data.zeroize ? 0x02 : 0x00);
                b0 |= (byte)(data.alarm ? 0x01 : 0x00);
                list.Add(b0);

                b0 = 0;
                // Last byte, with the same all-eight-bits layout; with only ibit and
                // type1Initialized set, it is 0x81.
                b0 |= (byte)(data.ibit ? 0x80 : 0x00);
                b0 |= (byte)(data.fill ? 0x40 : 0x00);
                b0 |= (byte)(data.keyProcessing ? 0x20 : 0x00);
                b0 |= (byte)(data.fullCapability ? 0x10 : 0x00);
                b0 |= (byte)(data.cryptoIsTransecMaster ? 0x08 : 0x00); 
                b0 |= (byte)(data.m5OperationsAvailable ? 0x04 : 0x00);
                b0 |= (byte)(data.m4OperationsAvailable ? 0x02 : 0x00);
                b0 |= (byte)(data.type1Initialized ? 0x01 : 0x00);
                list.Add(b0);
                
               return list.ToArray();
            }
        }
    }

    /// <summary>
    /// Used to get the emulator crypto 
    /// status in the emulator
    /// </summary>
    public class KIVEmulatorCryptoStatusMessage : Message
    {
        /// <summary>
        /// Created up front so the payload setter has an instance to fill; each complete decode
        /// assigns all 27 flags.
        /// </summary>
        public KIVEmulatorCryptoStatusData data = new KIVEmulatorCryptoStatusData();

        /// <summary>
        /// Build an empty kiv crypto status message
        /// Used in producing the bytes of the message
        /// </summary>
        public KIVEmulatorCryptoStatusMessage()
        {
            this.MessageSubId = Message.SubId.kivEmulatorCryptoStatus;
        }

        /// <summary>
        /// Build a kiv crypto status message from an existing message
        /// Used in parsing the bytes of the message
        /// 
        /// Usage:
        ///     KIVEmulatorCryptoStatusMessage cryptoStatus = new KIVEmulatorCryptoStatusMessage(message); 
        /// </summary>
        /// <param name="message">The raw Message</param>
        public KIVEmulatorCryptoStatusMessage(Message message) : base(message) { }

        /// <summary>
        /// Decodes four bytes using the same masks the control message encodes with. A payload
        /// shorter than four bytes throws IndexOutOfRangeException after the earlier flags have
        /// already been written.
        /// </summary>
        public override byte[] kivEmulatorPayload
        {
            set
            {
                // Bits 7 to 3 of byte 0 are ignored: a byte 0 of 0x05 sets emulatorMode and
                // timeSource and clears clockPowerLoss.
                this.data.emulatorMode = (value[0] & 0x04) != 0x00;
                this.data.clockPowerLoss = (value[0] & 0x02) != 0x00;
                this.data.timeSource = (value[0] & 0x01) != 0x00;
                // A flag is true whenever its bit is set, whatever the other bits hold: a byte 1
                // of 0x11 makes batteryLow and powerRegFail true and the other six flags false.
                this.data.rtcFail = (value[1] & 0x80) != 0x00;
                this.data.zeroizeDetected = (value[1] & 0x40) != 0x00;
                this.data.tamperDetected = (value[1] & 0x20) != 0x00;
                this.data.batteryLow = (value[1] & 0x10) != 0x00;
                this.data.cryptoFail = (value[1] & 0x08) != 0x00;
                this.data.cryptoToHostFail = (value[1] & 0x04) != 0x00;
                this.data.hostToCryptoFail = (value[1] & 0x02) != 0x00;
                this.data.powerRegFail = (value[1] & 0x01) != 0x00;
                this.data.m4CodeWindowActive = (value[2] & 0x80) != 0x00;
                this.data.m4CodeWindowEnabled = (value[2] & 0x40) != 0x00;
                this.data.maintRequired = (value[2] & 0x20) != 0x00;
                this.data.lastIBITPassed = (value[2] & 0x10) != 0x00;
                this.data.unavailable = (value[2] & 0x08) != 0x00;
                this.data.emulatorHoldOff = (value[2] & 0x04) != 0x00;
                this.data.zeroize = (value[2] & 0x02) != 0x00;
                this.data.alarm = (value[2] & 0x01) != 0x00;
                this.data.ibit = (value[3] & 0x80) != 0x00;
                this.data.fill = (value[3] & 0x40) != 0x00;
                this.data.keyProcessing = (value[3] & 0x20) != 0x00;
                this.data.fullCapability = (value[3] & 0x10) != 0x00;
                this.data.cryptoIsTransecMaster = (value[3] & 0x08) != 0x00;
                this.data.m5OperationsAvailable = (value[3] & 0x04) != 0x00;
                this.data.m4OperationsAvailable = (value[3] & 0x02) != 0x00;
                this.data.type1Initialized = (value[3] & 0x01) != 0x00;
            }
        }
    }

    /// <summary>
    /// Used to get the emulator version 
    /// info from the emulator
    /// </summary>
    public class KIVEmulatorGetVersionInfoMessage : Message
    {
        /// <summary>
        /// Filled by the payload setter and reused across decodes, which is why each field is
        /// cleared before its bytes are OR-ed in.
        /// </summary>
        public KIVEmulatorVersionInfo data = new KIVEmulatorVersionInfo();

        /// <summary>
        /// Build an empty emulator version info message
        /// Used in producing the bytes of the message
        /// </summary>
        public KIVEmulatorGetVersionInfoMessage()
        {
            this.MessageSubId = Message.SubId.kivEmulatorGetVersionInfo;
        }

        /// <summary>
        /// Build an emulator version info message from an existing message
        /// Used in parsing the bytes of the message
        /// 
        /// Usage:
        ///     KIVEmulatorGetVersionInfoMessage versionInfo = new KIVEmulatorGetVersionInfoMessage(message); 
        /// </summary>
        /// <param name="message">The raw Message</param>
        public KIVEmulatorGetVersionInfoMessage(Message message) : base(message) { }

        /// <summary>
        /// Decodes a 40-byte payload as ten consecutive 32-bit little-endian values, in the same
        /// order the set message writes them; a shorter array throws IndexOutOfRangeException
        /// partway through.
        /// </summary>
        public override byte[] kivEmulatorPayload
        {
            set
            {
                // Reset to zero first, because otherwise the OR steps below would merge the new
                // bytes into the value left by a previous decode.
                this.data.coreModuleVersion = 0x00;
                // Four bytes go from lowest to highest: bytes 04 03 02 01 give 0x01020304.
                this.data.coreModuleVersion |= (Convert.ToUInt32(value[0]) << 0x00);
                this.data.coreModuleVersion |= (Convert.ToUInt32(value[1]) << 0x08);
                this.data.coreModuleVersion |= (Convert.ToUInt32(value[2]) << 0x10);
                this.data.coreModuleVersion |= (Convert.ToUInt32(value[3]) << 0x18);

                this.data.configurationFileVersion = 0x00;
                this.data.configurationFileVersion |= (Convert.ToUInt32(value[4]) << 0x00);
                this.data.configurationFileVersion |= (Convert.ToUInt32(value[5]) << 0x08);
                this.data.configurationFileVersion |= (Convert.ToUInt32(value[6]) << 0x10);
                this.data.configurationFileVersion |= (Convert.ToUInt32(value[7]) << 0x18);

                this.data.iffModuleCodeVersion = 0x00;
                this.data.iffModuleCodeVersion |= (Convert.ToUInt32(value[8]) << 0x00);
                this.data.iffModuleCodeVersion |= (Convert.ToUInt32(value[9]) << 0x08);
                this.data.iffModuleCodeVersion |= (Convert.ToUInt32(value[10]) << 0x10);
                this.data.iffModuleCodeVersion |= (Convert.ToUInt32(value[11]) << 0x18);

                this.data.iffUnclassifiedLoadableCodeVersion = 0x00;
                this.data.iffUnclassifiedLoadableCodeVersion |= (Convert.ToUInt32(value[12]) << 0x00);
                this.data.iffUnclassifiedLoadableCodeVersion |= (Convert.ToUInt32(value[13]) << 0x08);
                this.data.iffUnclassifiedLoadableCodeVersion |= (Convert.ToUInt32(value[14]) << 0x10);
                this.data.iffUnclassifiedLoadableCodeVersion |= (Convert.ToUInt32(value[15]) << 0x18);

                this.data.iffClassifiedLoadableCodeVersion = 0x00;
                this.data.iffClassifiedLoadableCodeVersion |= (Convert.ToUInt32(value[16]) << 0x00);
                this.data.iffClassifiedLoadableCodeVersion |= (Convert.ToUInt32(value[17]) << 0x08);
                this.data.iffClassifiedLoadableCodeVersion |= (Convert.ToUInt32(value[18]) << 0x10);
                this.data.iffClassifiedLoadableCodeVersion |= (Convert.ToUInt32(value[19]) << 0x18);

                this.data.cryptoFPGAFirmwareVersion = 0x00;
                this.data.cryptoFPGAFirmwareVersion |= (Convert.ToUInt32(value[20]) << 0x00);
                this.data.cryptoFPGAFirmwareVersion |= (Convert.ToUInt32(value[21]) << 0x08);
                this.data.cryptoFPGAFirmwareVersion |= (Convert.ToUInt32(value[22]) << 0x10);
                this.data.cryptoFPGAFirmwareVersion |= (Convert.ToUInt32(value[23]) << 0x18);

                this.data.interfaceFPGAFirmwareVersion = 0x00;
                this.data.interfaceFPGAFirmwareVersion |= (Convert.ToUInt32(value[24]) << 0x00);
                this.data.interfaceFPGAFirmwareVersion |= (Convert.ToUInt32(value[25]) << 0x08);
                this.data.interfaceFPGAFirmwareVersion |= (Convert.ToUInt32(value[26]) << 0x10);
                this.data.interfaceFPGAFirmwareVersion |= (Convert.ToUInt32(value[27]) << 0x18);

                // The spare value is decoded like the others and fills bytes 28 to 31, so the last
                // two values start at byte 32.
                this.data.spare = 0x00;
                this.data.spare |= (Convert.ToUInt32(value[28]) << 0x00);
                this.data.spare |= (Convert.ToUInt32(value[29]) << 0x08);
                this.data.spare |= (Convert.ToUInt32(value[30]) << 0x10);
                this.data.spare |= (Convert.ToUInt32(value[31]) << 0x18);

                this.data.cryptoCCAVersion = 0x00;
                this.data.cryptoCCAVersion |= (Convert.ToUInt32(value[32]) << 0x00);
                this.data.cryptoCCAVersion |= (Convert.ToUInt32(value[33]) << 0x08);
                this.data.cryptoCCAVersion |= (Convert.ToUInt32(value[34]) << 0x10);
                this.data.cryptoCCAVersion |= (Convert.ToUInt32(value[35]) << 0x18);

                this.data.powerCCAVersion = 0x00;
                this.data.powerCCAVersion |= (Convert.ToUInt32(value[36]) << 0x00);
                this.data.powerCCAVersion |= (Convert.ToUInt32(value[37]) << 0x08);
                this.data.powerCCAVersion |= (Convert.ToUInt32(value[38]) << 0x10);
                this.data.powerCCAVersion |= (Convert.ToUInt32(value[39]) << 0x18);
            }
        }
    }

    /// <summary>
    /// Used to set the emulator version 
    /// info in the emulator
    /// </summary>
    public class KIVEmulatorSetVersionInfoMessage : Message
    {
        /// <summary>
        /// Read directly by the payload getter, so the values to send must be assigned to its
        /// fields before the payload is requested.
        /// </summary>
        public KIVEmulatorVersionInfo data = new KIVEmulatorVersionInfo();

        /// <summary>
        /// Build an empty emulator version info message
        /// Used in producing the bytes of the message
        /// </summary>
        public KIVEmulatorSetVersionInfoMessage()
        {
            this.MessageSubId = Message.SubId.kivEmulatorSetVersionInfo;
        }

        /// <summary>
        /// Build an emulator version info message from an existing message
        /// 
        /// Usage:
        ///     KIVEmulatorSetVersionInfoMessage versionInfo = new KIVEmulatorSetVersionInfoMessage(message); 
        /// </summary>
        /// <param name="message">The raw Message</param>
        public KIVEmulatorSetVersionInfoMessage(Message message) : base(message) { }

        /// <summary>
        /// Produces 40 bytes: ten 32-bit values, each split lowest byte first, in the order the get
        /// message decodes them.
        /// </summary>
        public override byte[] kivEmulatorPayload
        {
            get
            {                
                // Masking with 0xFF keeps every shifted value within 0 to 255, so Convert.ToByte
                // does not overflow; a coreModuleVersion of 0x01020304 becomes the first four
                // bytes 04 03 02 01.
                List<byte> list = new List<byte> {
                    Convert.ToByte((data.coreModuleVersion >> 0x00) & 0xFF),
                    Convert.ToByte((data.coreModuleVersion >> 0x08) & 0xFF),
                    Convert.ToByte((data.coreModuleVersion >> 0x10) & 0xFF),
                    Convert.ToByte((data.coreModuleVersion >> 0x18) & 0xFF),

                    Convert.ToByte((data.configurationFileVersion >> 0x00) & 0xFF),
                    Convert.ToByte((data.configurationFileVersion >> 0x08) & 0xFF),
                    Convert.ToByte((data.configurationFileVersion >> 0x10) & 0xFF),
                    Convert.ToByte((data.configurationFileVersion >> 0x18) & 0xFF),

                    Convert.ToByte((data.iffModuleCodeVersion >> 0x00) & 0xFF),
                    Convert.ToByte((data.iffModuleCodeVersion >> 0x08) & 0xFF),
                    Convert.ToByte((data.iffModuleCodeVersion >> 0x10) & 0xFF),
                    Convert.ToByte((data.iffModuleCodeVersion >> 0x18) & 0xFF),

                    Convert.ToByte((data.iffUnclassifiedLoadableCodeVersion >> 0x00) & 0xFF),
                    Convert.ToByte((data.iffUnclassifiedLoadableCodeVersion >> 0x08) & 0xFF),
                    Convert.ToByte((data.iffUnclassifiedLoadableCodeVersion >> 0x10) & 0xFF),
                    Convert.ToByte((data.iffUnclassifiedLoadableCodeVersion >> 0x18) & 0xFF),

                    Convert.ToByte((data.iffClassifiedLoadableCodeVersion >> 0x00) & 0xFF),
                    Convert.ToByte((data.iffClassifiedLoadableCodeVersion >> 0x08) & 0xFF),
                    Convert.ToByte((data.iffClassifiedLoadableCodeVersion >> 0x10) & 0xFF),
                    Convert.ToByte((data.iffClassifiedLoadableCodeVersion >> 0x18) & 0xFF),

                    Convert.ToByte((data.cryptoFPGAFirmwareVersion >> 0x00) & 0xFF),
                    Convert.ToByte((data.cryptoFPGAFirmwareVersion >> 0x08) & 0xFF),
                    Convert.ToByte((data.cryptoFPGAFirmwareVersion >> 0x10) & 0xFF),
                    Convert.ToByte((data.cryptoFPGAFirmwareVersion >> 0x18) & 0xFF),

                    Convert.ToByte((data.interfaceFPGAFirmwareVersion >> 0x00) & 0xFF),
                    Convert.ToByte((data.interfaceFPGAFirmwareVersion >> 0x08) & 0xFF),
                    Convert.ToByte((data.interfaceFPGAFirmwareVersion >> 0x10) & 0xFF),
                    Convert.ToByte((data.interfaceFPGAFirmwareVersion >> 0x18) & 0xFF),

                    Convert.ToByte((data.spare >> 0x00) & 0xFF),
                    Convert.ToByte((data.spare >> 0x08) & 0xFF),
                    Convert.ToByte((data.spare >> 0x10) & 0xFF),
                    Convert.ToByte((data.spare >> 0x18) & 0xFF),

                    Convert.ToByte((data.cryptoCCAVersion >> 0x00) & 0xFF),
                    Convert.ToByte((data.cryptoCCAVersion >> 0x08) & 0xFF),
                    Convert.ToByte((data.cryptoCCAVersion >> 0x10) & 0xFF),
                    Convert.ToByte((data.cryptoCCAVersion >> 0x18) & 0xFF),

                    Convert.ToByte((data.powerCCAVersion >> 0x00) & 0xFF),
                    Convert.ToByte((data.powerCCAVersion >> 0x08) & 0xFF),
                    Convert.ToByte((data.powerCCAVersion >> 0x10) & 0xFF),
                    Convert.ToByte((data.powerCCAVersion >> 0x18) & 0xFF),
                };
                
                // The array always holds 40 bytes, ten values of four bytes each.
                return list.ToArray();
            }
        }
    }
}
