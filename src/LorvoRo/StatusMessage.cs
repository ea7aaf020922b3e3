/*
 * Holds one station's link statistics, decodes them from a fixed 82-byte block, and wraps a local
 * and a remote block in a 164-byte status payload. StatusMessage.lorvoroPayload writes both blocks
 * in the same field order and widths that LORVORO_STATS.populate reads, so the two must change
 * together. AdvancedStatusMessage reuses the same block layout. All multi-byte fields go through
 * BitConverter and so use host byte order.
 */
using System;
using System.Collections.Generic;
using Gdl90;

namespace Gdl90.LorvoRo
{
    /// <summary>
    /// Property bag for one station. populate fills it when decoding, and the payload getters read
    /// it when encoding.
    /// </summary>
    public class LORVORO_STATS
    {
        public int Latitude_ddE7 { get; set; }
        public int Longitude_ddE7 { get; set; }
        public int GnssAltitude_mm { get; set; }
        public uint HorizontalAccuracy_mm { get; set; }
        public uint VerticalAccuracy_mm { get; set; }
        public uint VelocityAccuracy_mmps { get; set; }
        public int VerticalVelocity_mmps { get; set; }
        public int NorthVelocity_mmps { get; set; }
        public int EastVelocity_mmps { get; set; }
        public byte GpsFix { get; set; }
        public byte GpsSatellites { get; set; }
        public UInt16 TxFrames { get; set; }
        public UInt16 RxFrames { get; set; }
        public UInt16 DroppedFrames { get; set; }
        /// <summary>
        /// Filled only by populate, from the link status word shifted right by one; neither payload
        /// getter writes it back.
        /// </summary>
        public UInt16 Spare { get; set; }
        public UInt32 TxByteTotal { get; set; }
        public UInt32 RxByteTotal { get; set; }
        public UInt16 TxFramesPerSecond { get; set; }
        public UInt16 RxFramesPerSecond { get; set; }
        public UInt16 TxBytesPerSecond { get; set; }
        public UInt16 RxBytesPerSecond { get; set; }
        public byte RxFrameQueueDepth { get; set; }
        public byte RxFrameMaxQueueDepth { get; set; }
        public byte TxFrameQueueDepth { get; set; }
        public byte TxFrameMaxQueueDepth { get; set; }
        public Int16 PrimaryAvgRSSI_dbE2 { get; set; }
        public UInt16 PrimaryBeaconFramesRx { get; set; }
        public UInt16 PrimaryDataFramesRx { get; set; }
        public UInt16 PrimaryMissedRx { get; set; }
        /// <summary>
        /// Shares a single 16-bit word at block offset 44 with SecondaryRadioLinkStatus rather than
        /// having its own byte.
        /// </summary>
        public bool PrimaryRadioLinkStatus { get; set; }
        public Int16 SecondaryAvgRSSI_dbE2 { get; set; }
        public UInt16 SecondaryBeaconFramesRx { get; set; }
        public UInt16 SecondaryDataFramesRx { get; set; }
        public UInt16 SecondaryMissedRx { get; set; }
        public bool SecondaryRadioLinkStatus { get; set; }


        /// <summary>
        /// Expects at least 82 bytes. Offsets are absolute from index 0, so callers must first copy
        /// the block out of the larger payload. A shorter array throws partway, with earlier
        /// properties already updated.
        /// </summary>
        public void populate(byte[] value)
        {
            // Nine 32-bit values fill bytes 0-35, hence the index*4 offsets; for example
            // NorthVelocity is the eighth and sits at 7*4 = 28.
            Latitude_ddE7 = BitConverter.ToInt32(value, 0 * 4);
            Longitude_ddE7 = BitConverter.ToInt32(value, 1 * 4);
            GnssAltitude_mm = BitConverter.ToInt32(value, 2 * 4);
            HorizontalAccuracy_mm = BitConverter.ToUInt32(value, 3 * 4);
            VerticalAccuracy_mm = BitConverter.ToUInt32(value, 4 * 4);
            VelocityAccuracy_mmps = BitConverter.ToUInt32(value, 5 * 4);
            VerticalVelocity_mmps = BitConverter.ToInt32(value, 6 * 4);
            NorthVelocity_mmps = BitConverter.ToInt32(value, 7 * 4);
            EastVelocity_mmps = BitConverter.ToInt32(value, 8 * 4);
            GpsFix = value[36];
            GpsSatellites = value[37];
            // From here fields sit at explicit offsets: two single bytes at 36-37, then three
            // 16-bit counters at 38, 40 and 42.
            TxFrames = BitConverter.ToUInt16(value, 38);
            RxFrames = BitConverter.ToUInt16(value, 40);
            DroppedFrames = BitConverter.ToUInt16(value, 42);

            // Bit 0 of the word at 44 is the primary link and bit 1 the secondary, so 0x0002 means
            // only the secondary link is up.
            UInt16 uint16 = BitConverter.ToUInt16(value, 44);
            PrimaryRadioLinkStatus = (uint16 & 0x0001) > 0;
            SecondaryRadioLinkStatus = (uint16 & 0x0002) > 0;
            Spare = (UInt16)(uint16 >> 1);

            // The totals are 32-bit at 46 and 50, followed by four 16-bit rates at 54-61 and four
            // queue bytes at 62-65.
            TxByteTotal = BitConverter.ToUInt32(value, 46);
            RxByteTotal = BitConverter.ToUInt32(value, 50);
            TxFramesPerSecond = BitConverter.ToUInt16(value, 54);
            RxFramesPerSecond = BitConverter.ToUInt16(value, 56);
            TxBytesPerSecond = BitConverter.ToUInt16(value, 58);
            RxBytesPerSecond = BitConverter.ToUInt16(value, 60);
            RxFrameQueueDepth = value[62];
            RxFrameMaxQueueDepth = value[63];
            TxFrameQueueDepth = value[64];
            TxFrameMaxQueueDepth = value[65];
            // Each radio's group is a signed 16-bit RSSI plus three 16-bit counters, 8 bytes in
            // all. The primary group sits at 66-73 and the secondary at 74-81, ending exactly at
            // the 82-byte block size.
            PrimaryAvgRSSI_dbE2 = BitConverter.ToInt16(value, 66);
            PrimaryBeaconFramesRx = BitConverter.ToUInt16(value, 68);
            PrimaryDataFramesRx = BitConverter.ToUInt16(value, 70);
            PrimaryMissedRx = BitConverter.ToUInt16(value, 72);

            SecondaryAvgRSSI_dbE2 = BitConverter.ToInt16(value, 74);
            SecondaryBeaconFramesRx = BitConverter.ToUInt16(value, 76);
            SecondaryDataFramesRx = BitConverter.ToUInt16(value, 78);
            SecondaryMissedRx = BitConverter.ToUInt16(value, 80);
        }
    }

    public class StatusMessage : Message
    {
        public LORVORO_STATS local = new LORVORO_STATS();
        public LORVORO_STATS remote = new LORVORO_STATS();

        public StatusMessage()
            : base()
        {
            MessageSubtype = SubType.STATS_MESSAGE;
        }

        public StatusMessage(Message message)
            : base(message)
        {

        }

        /// <summary>
        /// Copies references, not values: the new message shares the source's LORVORO_STATS
        /// objects, so later changes to either show in both. The advanced message's version, data
        /// sources, temperatures and sync fields are not carried over. The parameterless base
        /// constructor runs implicitly.
        /// </summary>
        public StatusMessage(AdvancedStatusMessage message)
        {
            MessageSubtype = SubType.STATS_MESSAGE;
            local = message.local;
            remote = message.remote;
        }

        public override byte[] lorvoroPayload
        {
            get
            {
                // The payload is the local block then the remote block, 82 bytes each, with no
                // leading version byte, unlike the advanced status payload.
                List<byte> payload = new List<byte>();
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

                // Only bits 0 and 1 are set; Spare is not encoded.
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

                // Mirrors the local block, so the remote data starts at offset 82, where the
                // setter expects it.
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

                return payload.ToArray();
            }
            set
            {
                // Any length other than exactly 164 is ignored silently, leaving local and remote
                // as they were; a 194-byte advanced payload assigned here would be dropped.
                if (value.Length == 82 + 82)
                {
                    // One buffer is reused for both halves, since populate consumes it before the
                    // next copy.
                    byte[] myStats = new byte[82];

                    Array.Copy(value, 0, myStats, 0, 82);
                    local.populate(myStats);

                    Array.Copy(value, 82, myStats, 0, 82);
                    remote.populate(myStats);
                }
            }
        }
    }
}
