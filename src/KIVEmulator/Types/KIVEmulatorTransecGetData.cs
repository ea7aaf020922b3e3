/*
 * Plain holder for transec time-of-day fields, with day held in 16 bits. These are followed by a
 * 16-bit cvi and four one-byte stagger and spreading values.
 */
namespace Gdl90.KIVEmulator
{
    public class KIVEmulatorTransecGetData
    {
        public byte year;
        public ushort day;
        public byte hour;
        public byte minute;
        public byte second;
        public byte tenths;
        public byte hundredths;

        public ushort cvi;
        public byte interrogationStagger;
        public byte interrogationSpreadingIndex;
        public byte reportStagger;
        public byte reportSpreadingIndex;
    };

}
