/*
 * Holds an acceleration in meters per second squared and converts it to and from multiples of g.
 */
namespace Units
{
    public struct Acceleration
    {
        public double MetersPerSecondSquared { get; }
        public Acceleration(double mps2) { MetersPerSecondSquared = mps2; }

        /// <summary>
        /// Example: 19.62 m/s² gives 2 g.
        /// </summary>
        public double G { get { return MetersPerSecondSquared / Constants.MetersPerSecondSquaredPerG; } }
        public static Acceleration FromG(double g) { return new Acceleration(g * Constants.MetersPerSecondSquaredPerG); }
    }
}
