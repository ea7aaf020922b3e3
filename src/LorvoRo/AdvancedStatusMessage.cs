/*
 * Encodes and decodes an extended status payload. It carries the 82-byte link statistics block for
 * a local and a remote station, then a timestamp and 5-byte device identifier for each, two board
 * temperatures and a packed sync and fault byte. The lorvoroPayload getter writes the fields in a
 * fixed order with BitConverter, so multi-byte values use host byte order. The setter reads them
 * back in the same order and hands each 82-byte block to LORVORO_STATS.populate. A leading version
 * byte decides how much of the tail the setter reads: temperatures from version 2 on, and the
 * packed byte from version 3 on.
 */
using System;
using System.Collections.Generic;
using Gdl90;

namespace Gdl90.LorvoRo
{
    public class AdvancedStatusMessage : Message
    {
        /// <summary>
        /// Written as the first payload byte. The getter always emits the temperature and packed
        /// status bytes, whatever this holds. The setter reads the temperatures only from version 2
        /// and the packed byte only from version 3, so a value below 3 here makes a decoder skip
        /// the final byte.
        /// </summary>
        public byte version = 2;
        public LORVORO_STATS local = new LORVORO_STATS();
        public LORVORO_STATS remote = new LORVORO_STATS();
        /// <summary>
        /// Signed board temperatures; each travels as one two's-complement byte, so -5 is sent as
        /// 0xFB and read back as -5.
        /// </summary>
        public sbyte localBoardTemp;
        public sbyte remoteBoardTemp;

        /// <summary>
        /// Stored in two bits of the packed status byte, so only values 0 to 3 survive a round
        /// trip.
        /// </summary>
        public enum RADIO_SYNC_SOURCE : byte
        {
            NO_SYNC = 0x00,
            HW_UTC = 0x01,
            HW_TIM = 0x02,
        };

        public class LorvoroStatsDataSource
        {
            public UInt64 timestamp { get; set; }
            /// <summary>
            /// Five bytes long as created. The getter appends whatever array is here, so replacing
            /// it with another length shifts every later offset. The setter copies exactly five
            /// bytes into the existing array.
            /// </summary>
            public byte[] deviceId { get; set; }

            public LorvoroStatsDataSource()
            {
                deviceId = new byte[5];
            }
        };

        public LorvoroStatsDataSource localDataSource = new LorvoroStatsDataSource();
        public LorvoroStatsDataSource remoteDataSource = new LorvoroStatsDataSource();

        public RADIO_SYNC_SOURCE localPPSSync;
        public RADIO_SYNC_SOURCE remotePPSSync;
        public bool isRemoteFault;
        public byte radioFaultCode;

        /// <summary>
        /// Creates an empty message tagged with the advanced-status subtype; version defaults to 2.
        /// </summary>
        public AdvancedStatusMessage()
            : base()
        {
            MessageSubtype = SubType.ADVANCED_STATUS;
        }

        public AdvancedStatusMessage(Message message)
            : base(message)
        {

        }

        public override byte[] lorvoroPayload
        {
            get
            {
                // Layout: version (1), local stats (82), remote stats (82), local timestamp and id
                // (8+5), remote timestamp and id (8+5), two temperatures (2) and the packed byte
                // (1), for 194 bytes when the ids are five bytes long.
                List<byte> payload = new List<byte>() { version };
                // This 82-byte block must keep the field order and widths that
                // LORVORO_STATS.populate reads, because the setter decodes it with that method.
                payload.AddRange(BitConverter.GetBytes(local.Latitude_ddE7));
                payload.AddRange(BitConverter.GetBytes(local.Longitude_ddE7));
                payload.AddRange(BitConverter.GetBytes(local.GnssAltitude_mm));
                payload.AddRange(BitConverter.GetBytes(local.HorizontalAccuracy_mm));
                payload.AddRange(BitConverter.GetBytes(local.VerticalAccuracy_mm));
                payload.AddRange(BitConverter.GetBytes(local.VelocityAccuracy_mmps));
                payload.AddRange(BitConverter.GetBytes(local.VerticalVelocity_mmps));
                payload.AddRange(BitConverter.GetBytes(local.NorthVelocity_mmps));
                payload.AddRange(BitConverter.GetBytes(local.EastVelocity_mmps));
                payload.Add(local.GpsFix);
                payload.Add(local.GpsSatellites);
                payload.AddRange(BitConverter.GetBytes(local.TxFrames));
                payload.AddRange(BitConverter.GetBytes(local.RxFrames));
                payload.AddRange(BitConverter.GetBytes(local.DroppedFrames));

                // Link status word: bit 0 is the primary radio link and bit 1 the secondary; all
                // other bits are written as zero.
                UInt16 uint16 = 0;

                if (local.PrimaryRadioLinkStatus) uint16 |= 0x0001;
                if (local.SecondaryRadioLinkStatus) uint16 |= 0x0002;

                payload.AddRange(BitConverter.GetBytes(uint16));

                payload.AddRange(BitConverter.GetBytes(local.TxByteTotal));
                payload.AddRange(BitConverter.GetBytes(local.RxByteTotal));
                payload.AddRange(BitConverter.GetBytes(local.TxFramesPerSecond));
                payload.AddRange(BitConverter.GetBytes(local.RxFramesPerSecond));
                payload.AddRange(BitConverter.GetBytes(local.TxBytesPerSecond));
                payload.AddRange(BitConverter.GetBytes(local.RxBytesPerSecond));
                payload.Add(local.RxFrameQueueDepth);
                payload.Add(local.RxFrameMaxQueueDepth);
                payload.Add(local.TxFrameQueueDepth);
                payload.Add(local.TxFrameMaxQueueDepth);
                payload.AddRange(BitConverter.GetBytes(local.PrimaryAvgRSSI_dbE2));
                payload.AddRange(BitConverter.GetBytes(local.PrimaryBeaconFramesRx));
                payload.AddRange(BitConverter.GetBytes(local.PrimaryDataFramesRx));
                payload.AddRange(BitConverter.GetBytes(local.PrimaryMissedRx));

                payload.AddRange(BitConverter.GetBytes(local.SecondaryAvgRSSI_dbE2));
                payload.AddRange(BitConverter.GetBytes(local.SecondaryBeaconFramesRx));
                payload.AddRange(BitConverter.GetBytes(local.SecondaryDataFramesRx));
                payload.AddRange(BitConverter.GetBytes(local.SecondaryMissedRx));

                // The remote block repeats the local layout field for field and starts at payload
                // offset 83.
                payload.AddRange(BitConverter.GetBytes(remote.Latitude_ddE7));
                payload.AddRange(BitConverter.GetBytes(remote.Longitude_ddE7));
                payload.AddRange(BitConverter.GetBytes(remote.GnssAltitude_mm));
                payload.AddRange(BitConverter.GetBytes(remote.HorizontalAccuracy_mm));
                payload.AddRange(BitConverter.GetBytes(remote.VerticalAccuracy_mm));
                payload.AddRange(BitConverter.GetBytes(remote.VelocityAccuracy_mmps));
                payload.AddRange(BitConverter.GetBytes(remote.VerticalVelocity_mmps));
                payload.AddRange(BitConverter.GetBytes(remote.NorthVelocity_mmps));
                payload.AddRange(BitConverter.GetBytes(remote.EastVelocity_mmps));
                payload.Add(remote.GpsFix);
                payload.Add(remote.GpsSatellites);
                payload.AddRange(BitConverter.GetBytes(remote.TxFrames));
                payload.AddRange(BitConverter.GetBytes(remote.RxFrames));
                payload.AddRange(BitConverter.GetBytes(remote.DroppedFrames));

                uint16 = 0;

                if (remote.PrimaryRadioLinkStatus) uint16 |= 0x0001;
                if (remote.SecondaryRadioLinkStatus) uint16 |= 0x0002;

                payload.AddRange(BitConverter.GetBytes(uint16));

                payload.AddRange(BitConverter.GetBytes(remote.TxByteTotal));
                payload.AddRange(BitConverter.GetBytes(remote.RxByteTotal));
                payload.AddRange(BitConverter.GetBytes(remote.TxFramesPerSecond));
                payload.AddRange(BitConverter.GetBytes(remote.RxFramesPerSecond));
                payload.AddRange(BitConverter.GetBytes(remote.TxBytesPerSecond));
                payload.AddRange(BitConverter.GetBytes(remote.RxBytesPerSecond));
                payload.Add(remote.RxFrameQueueDepth);
                payload.Add(remote.RxFrameMaxQueueDepth);
                payload.Add(remote.TxFrameQueueDepth);
                payload.Add(remote.TxFrameMaxQueueDepth);
                payload.AddRange(BitConverter.GetBytes(remote.PrimaryAvgRSSI_dbE2));
                payload.AddRange(BitConverter.GetBytes(remote.PrimaryBeaconFramesRx));
                payload.AddRange(BitConverter.GetBytes(remote.PrimaryDataFramesRx));
                payload.AddRange(BitConverter.GetBytes(remote.PrimaryMissedRx));

                payload.AddRange(BitConverter.GetBytes(remote.SecondaryAvgRSSI_dbE2));
                payload.AddRange(BitConverter.GetBytes(remote.SecondaryBeaconFramesRx));
                payload.AddRange(BitConverter.GetBytes(remote.SecondaryDataFramesRx));
                payload.AddRange(BitConverter.GetBytes(remote.SecondaryMissedRx));

                payload.AddRange(BitConverter.GetBytes(localDataSource.timestamp));
                payload.AddRange(localDataSource.deviceId);
                payload.AddRange(BitConverter.GetBytes(remoteDataSource.timestamp));
                payload.AddRange(remoteDataSource.deviceId);

                payload.Add((byte)localBoardTemp);
                payload.Add((byte)remoteBoardTemp);

                // Packed byte: bits 0-1 hold the local sync source, bits 2-3 the remote sync
                // source, bits 4-6 the fault code and bit 7 the remote fault. For example, HW_UTC
                // (1), HW_TIM (2), fault code 5 and a remote fault give 0x01 | 0x08 | 0x50 | 0x80
                // = 0xD9.
                byte tempByte = 0;
                tempByte |= (byte)(((byte)localPPSSync) & 0x3);
                tempByte |= (byte)((((byte)remotePPSSync) & 0x3) << 2);
                // Only the low three bits of the fault code fit, so a code of 9 is sent as 1.
                tempByte |= (byte)((radioFaultCode & 0x07) << 4);
                tempByte |= (byte)((isRemoteFault) ? 0x80 : 0x00);

                payload.Add(tempByte);

                return payload.ToArray();
            }
            set
            {
                // Reads sequentially with a running offset. If the input is shorter than the
                // layout for its version, Array.Copy or BitConverter throws. Fields decoded before
                // that point stay overwritten.
                int offset = 0;
                version = value[offset++];

                // One scratch buffer serves both blocks: populate reads it fully before the second
                // copy overwrites it.
                byte[] myStats = new byte[82];

                Array.Copy(value, offset, myStats, 0, 82);
                local.populate(myStats);
                offset += 82;

                Array.Copy(value, offset, myStats, 0, 82);
                remote.populate(myStats);
                offset += 82;


                localDataSource.timestamp = BitConverter.ToUInt64(value, offset);
                offset += 8;
                Array.Copy(value, offset, localDataSource.deviceId, 0, 5);
                offset += 5;

                remoteDataSource.timestamp = BitConverter.ToUInt64(value, offset);
                offset += 8;
                Array.Copy(value, offset, remoteDataSource.deviceId, 0, 5);
                offset += 5;


                // Temperatures exist only from version 2. A version 1 payload ends after the
                // remote device id at 191 bytes and leaves both temperature fields unchanged.
                if (version >= 2)
                {
                    localBoardTemp = (sbyte)value[offset++];
                    remoteBoardTemp = (sbyte)value[offset++];
                }

                // Decodes with the same masks the getter uses. Tracing 0xD9 gives local HW_UTC,
                // remote HW_TIM, fault code 5 and isRemoteFault true.
                if (version >= 3)
                {
                    localPPSSync = (RADIO_SYNC_SOURCE)(value[offset] & 0x03);
                    remotePPSSync = (RADIO_SYNC_SOURCE)((value[offset] & 0x0C) >> 2);
                    radioFaultCode = (byte)((value[offset] & 0x70) >> 4);
                    isRemoteFault = ((value[offset] & 0x80) == 0x80);
                    offset += 1;
                }
            }
        }
    }
}
