/*
 * Holds an angle in radians; degrees divide by radians per degree, so π gives 180.
 */
namespace Units
{
    public struct Angle
    {
        public double Radians { get; }
        public Angle(double rads) { Radians = rads; }

        public double Degrees { get { return Radians / Constants.RadiansPerDeg; } }
        public static Angle FromDegrees(double deg) { return new Angle(deg * Constants.RadiansPerDeg); }
    }
}
