/*
 * Encodes a GPS fix as a fixed 47-byte payload, written least significant byte first. The payload
 * getter reads the gpsData field and the current UTC clock on every call, so two reads can differ
 * in their first four bytes. The parameterless constructor sets the message id and version 2.
 * gpsData has no initializer, so it must be assigned before the payload is read, or the getter
 * throws NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Gdl90.Mode5
{
    public class GPSDataMessage : Message
    {
        // Mode-5 Specific message player
        public GPS_DATA gpsData;

        public GPSDataMessage()
            : base()
        {
            // Set the message specific items
            base.MessageId = Id.GPS_Data;
            base.Version = 2;
        }

        public GPSDataMessage(Message message)
            : base(message)
        {

        }

        override public Byte[] mode5Payload
        {
            get
            {
                List<byte> payload = new List<byte>();
                // The time field counts whole seconds since the fixed epoch, so currdays holds
                // seconds, not days. The uint cast drops the fractional part.
                TimeSpan ts = DateTime.UtcNow - new DateTime(1980, 1, 6);
                uint currdays = (uint)ts.TotalSeconds;

                // Each multi-byte field goes out least significant byte first. Shift binds tighter
                // than &, so data >> 8 & 0xFF takes bits 8–15.
                payload.Add((Byte)(currdays & 0xFF));
                payload.Add((Byte)(currdays>>8 & 0xFF));
                payload.Add((Byte)(currdays >> 16 & 0xFF));
                payload.Add((Byte)(currdays >> 24 & 0xFF));
                // Degrees are scaled by 10^7 and truncated toward zero, so 45.12345678 becomes
                // 451234567. Negative values go out as two's complement. ±180 fits, since an int
                // allows about ±214.7 degrees.
                int data = (int)(gpsData.latitude_dd * 10000000);
                payload.Add((Byte)(data & 0xFF));
                payload.Add((Byte)(data >> 8 & 0xFF));
                payload.Add((Byte)(data >> 16 & 0xFF));
                payload.Add((Byte)(data >> 24 & 0xFF));
                data = (int)(gpsData.longitude_dd * 10000000);
                payload.Add((Byte)(data & 0xFF));
                payload.Add((Byte)(data >> 8 & 0xFF));
                payload.Add((Byte)(data >> 16 & 0xFF));
                payload.Add((Byte)(data >> 24 & 0xFF));
                data = gpsData.altitude_mm;
                payload.Add((Byte)(data & 0xFF));
                payload.Add((Byte)(data >> 8 & 0xFF));
                payload.Add((Byte)(data >> 16 & 0xFF));
                payload.Add((Byte)(data >> 24 & 0xFF));
                data = (int)(gpsData.HPL_mm);
                payload.Add((Byte)(data & 0xFF));
                payload.Add((Byte)(data >> 8 & 0xFF));
                payload.Add((Byte)(data >> 16 & 0xFF));
                payload.Add((Byte)(data >> 24 & 0xFF));
                data = (int)(gpsData.VPL_cm);
                payload.Add((Byte)(data & 0xFF));
                payload.Add((Byte)(data >> 8 & 0xFF));
                payload.Add((Byte)(data >> 16 & 0xFF));
                payload.Add((Byte)(data >> 24 & 0xFF));
                data = (int)(gpsData.HFOM_mm);
                payload.Add((Byte)(data & 0xFF));
                payload.Add((Byte)(data >> 8 & 0xFF));
                payload.Add((Byte)(data >> 16 & 0xFF));
                payload.Add((Byte)(data >> 24 & 0xFF));
                // The next four fields are written as two bytes each, so only their low 16 bits
                // survive. For instance, 70000 goes out as 4464.
                data = gpsData.VFOM_cm;
                payload.Add((Byte)(data & 0xFF));
                payload.Add((Byte)(data >> 8 & 0xFF));
                data = gpsData.horizontalVelocityFOM_mmps;
                payload.Add((Byte)(data & 0xFF));
                payload.Add((Byte)(data >> 8 & 0xFF));
                data = gpsData.verticalVelocityFOM_mmps;
                payload.Add((Byte)(data & 0xFF));
                payload.Add((Byte)(data >> 8 & 0xFF));
                data = gpsData.verticalVelocity_cmps;
                payload.Add((Byte)(data & 0xFF));
                payload.Add((Byte)(data >> 8 & 0xFF));
                // Both horizontal velocities get the full four bytes, so signed values keep their
                // sign bits.
                data = gpsData.northSouthVelocity_mmps;
                payload.Add((Byte)(data & 0xFF));
                payload.Add((Byte)(data >> 8 & 0xFF));
                payload.Add((Byte)(data >> 16 & 0xFF));
                payload.Add((Byte)(data >> 24 & 0xFF));
                data = gpsData.eastWestVelocity_mmps;
                payload.Add((Byte)(data & 0xFF));
                payload.Add((Byte)(data >> 8 & 0xFF));
                payload.Add((Byte)(data >> 16 & 0xFF));
                payload.Add((Byte)(data >> 24 & 0xFF));
                payload.Add(gpsData.gpsFixType);
                // The flag byte holds HPL FD active in bit 0, integrity fault in bit 1 and
                // magnetic-north reference in bit 2. Bits 3–7 stay zero.
                Byte flags = 0;
                flags |= (Byte)(gpsData.hplFDActive?1:0);
                flags |= (Byte)(gpsData.integrityFaultActive?2:0);
                flags |= (Byte)(gpsData.horizontalReferenceMagneticNorth?4:0);
                payload.Add(flags);
                payload.Add(gpsData.numSatellitesInSolution);
                return payload.ToArray();
            }
        }
    }
}
