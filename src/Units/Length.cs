/*
 * Holds a length in meters, with conversions from feet and millimeters.
 */
namespace Units
{
    public struct Length
    {
        public double Meters { get; }
        public Length(double meters) { Meters = meters; }

        public double Feet { get { return Meters / Constants.MetersPerFoot; } }
        /// <summary>
        /// Example: 1000 feet gives 304.8 m.
        /// </summary>
        public static Length FromFeet(double feet) { return new Length(feet * Constants.MetersPerFoot); }
        public static Length FromMillimeters(double mm) { return new Length(mm / 1000); }
    }
}
