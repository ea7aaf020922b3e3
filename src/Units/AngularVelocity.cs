/*
 * Holds an angular velocity in radians per second and reuses Angle for the degree conversions.
 */
namespace Units
{
    public struct AngularVelocity
    {
        public double RadiansPerSecond { get; }
        public AngularVelocity(double radps) { RadiansPerSecond = radps; }

        public double DegreesPerSecond { get { return new Angle(RadiansPerSecond).Degrees; } }
        public static AngularVelocity FromDegreesPerSecond(double dps) { return new AngularVelocity(Angle.FromDegrees(dps).Radians); }

        public static AngularVelocity FromRevolutionsPerMinute(double rpm)
        {
            // One revolution is 2π radians, so 60 rpm gives 2π rad/s.
            return new AngularVelocity(rpm * Constants.RadiansPerCircle / Constants.SecondsPerMinute);
        }
    }
}
