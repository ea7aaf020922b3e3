/*
 * Parses and rebuilds a device's 12-byte identity record: bytes 0–3 give firmware major, minor,
 * build and hardware ID, and bytes 4–11 give a serial number in host byte order. FwId, imageCRC
 * and partNumber are set from outside and are not part of this record.
 */
namespace Gdl90
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    public class DeviceId
    {
        public string partNumber;

        public uint imageCRC = new uint();

        public byte FwId = new byte();

        internal static int Length => 12;

        public byte FwMajor { get; }

        public byte FwMinor { get; }

        public byte FwBuild { get; }

        public byte HwId { get; }

        public UInt64 SerialNumber { get; }

        /// <summary>
        /// A serial of zero or of all ones counts as absent.
        /// </summary>
        public bool Valid => SerialNumber != 0 && SerialNumber != UInt64.MaxValue;

        public DeviceId(byte[] data)
        {
            FwMajor = data[0];
            FwMinor = data[1];
            FwBuild = data[2];
            HwId = data[3];
            SerialNumber = BitConverter.ToUInt64(data, 4);
        }
        
        public override string ToString() => $"v{FwMajor}.{FwMinor}.{FwBuild}";

        public byte[] ToArray() 
        {
            var a = new List<byte>{ FwMajor, FwMinor, FwBuild, HwId };
            a.AddRange(BitConverter.GetBytes(SerialNumber));
            return a.ToArray();
        }
    }
}
