/*
 * Holds a speed in meters per second; the other units convert through Constants.
 */
namespace Units
{
    public struct Speed
    {
        public double MetersPerSecond { get; }
        public Speed(double mps) { MetersPerSecond = mps; }

        public double FeetPerMinute { get { return MetersPerSecond * Constants.SecondsPerMinute / Constants.MetersPerFoot; } }
        public static Speed FromFeetPerMinute(double ftpm) { return new Speed(ftpm * Constants.MetersPerFoot / Constants.SecondsPerMinute); }

        /// <summary>
        /// Example: 1 m/s × 3600 s/h ÷ 1852 m/nm ≈ 1.944 knots.
        /// </summary>
        public double Knots { get { return MetersPerSecond * Constants.SecondsPerHour / Constants.MetersPerNauticalMile; } }
        public static Speed FromKnots(double knots) { return new Speed(knots * Constants.MetersPerNauticalMile / Constants.SecondsPerHour); }

        public static Speed FromMillimetersPerSecond(double mmps) { return new Speed(mmps / 1000); }
    }
}
