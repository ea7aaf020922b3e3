/*
 * Holds a pressure in millibar, with no conversions.
 */
namespace Units
{
    public struct Pressure
    {
        public double Millibar { get; }
        public Pressure(double mbar) { Millibar = mbar; }
    }
}
