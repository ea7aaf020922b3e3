/*
 * Plain holder for a time-of-day value split into calendar and clock fields, with day widened to
 * 16 bits.
 */
namespace Gdl90.KIVEmulator
{
    public class KIVEmulatorTransecSetTOD
    {
        public byte year;
        public ushort day;
        public byte hour;
        public byte minute;
        public byte second;
        public byte tenths;
        public byte hundredths;

    };

}
