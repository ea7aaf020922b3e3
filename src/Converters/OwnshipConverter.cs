/*
 * Turns the raw integer fields of decoded report messages into values with units, one converter
 * class per message type. Each class does all its work in its constructor and exposes the results
 * as read-only properties. The ownship and external GPS converters leave a property null when the
 * raw field holds a no-data marker or the fix is too weak, so callers must check for null. The
 * other converters always fill every property, scaling fixed-point integers (thousandths,
 * hundredths, millimeters) into doubles first.
 */
using Gdl90.Bitfields;
using System;
using Units;

namespace Gdl90.Converters
{
    public class OwnshipConverter
    {
        /// <summary>
        /// Scales a signed coordinate so that 2^24 steps span 360 degrees; for example c = 4194304
        /// (2^22) gives 360 * 4194304 / 16777216 = 90.0.
        /// </summary>
        double DecodeCoordinateDo282(int c)
        {
            return 360.0 * c / Math.Pow(2, 24);
        }

        public double? Latitude { get; }

        public double? Longitude { get; }

        public Length? BaroAltitude { get; }

        public Speed? HorizontalVelocity { get; }

        public Angle? Heading { get; }

        public Speed? VerticalVelocity { get; }


        public OwnshipConverter(OwnshipReportMessage ownship)
        {
            // All three raw values being zero is read as no position, so Latitude and Longitude
            // stay null; if any one of them is non-zero, both coordinates are decoded.
            if (ownship.NIC != 0 || ownship.Latitude != 0 || ownship.Longitude != 0)
            {
                Latitude = DecodeCoordinateDo282(ownship.Latitude);
                Longitude = DecodeCoordinateDo282(ownship.Longitude);
            }

            if (ownship.Altitude != OwnshipReportMessage.AltitudeInvalid)
            {
                // Raw altitude counts 25-foot steps from -1000 ft: raw 0 gives -1000 ft and raw 41
                // gives 41 * 25 - 1000 = 25 ft.
                BaroAltitude = Length.FromFeet(ownship.Altitude * 25.0 - 1000);
            }

            if (ownship.HorizontalVelocity != OwnshipReportMessage.HorizontalVelocityInvalid)
            {
                HorizontalVelocity = Speed.FromKnots(ownship.HorizontalVelocity);
                // Heading is set only together with a valid horizontal velocity; raw heading has
                // 256 steps per turn, so raw 64 gives 64 * 360 / 256 = 90 degrees.
                Heading = Angle.FromDegrees(ownship.Heading * 360.0 / 256.0);
            }
            
            if (ownship.VerticalVelocity != -0x800)     // 0x800 as the report decodes it, a signed 12-bit value
            {
                // Each raw step is 64 ft/min, so raw 2 gives 128 ft/min and raw -3 gives -192
                // ft/min.
                VerticalVelocity = Speed.FromFeetPerMinute(ownship.VerticalVelocity * 64.0);
            }
        }
    }

    public class OwnshipGeoAltitudeConverter
    {
        public Length GnssAltitude { get; }
        public int GVA { get; }
        public OwnshipGeoAltitudeConverter(OwnshipGeoAltitudeMessage geoAlt)
        {
            GnssAltitude = Units.Length.FromFeet(geoAlt.Altitude * 5.0);
            // Buckets the vertical figure of merit: below 45 gives 2, 45 through 149 gives 1, and
            // 150 and above gives 0, so a value of 100 yields 1.
            if (geoAlt.VerticalFom < 45)
            {
                GVA = 2;
            }
            else if (geoAlt.VerticalFom < 150)
            {
                GVA = 1;
            }
            else
            {
                GVA = 0;
            }
        }
    }

    public class ExtGpsConverter
    {
        public double? Latitude { get; }
        public double? Longitude { get; }
        public Speed? NorthVelocity { get; }
        public Speed? EastVelocity { get; }
        public Speed? VerticalVelocity { get; }
        public Length? GeoAltitude { get; }
        public Length? PositionAccuracy { get; }
        public Length? VerticalAccuracy { get; }
        public Speed? VelocityAccuracy { get; }
        public ExtGpsConverter(ExtGpsMessage gps)
        {
            // A fix type below 3 leaves all nine properties null together, so a non-null Latitude
            // means the velocities and accuracies are set as well.
            if (gps.GpsFixType >= 3)
            {
                // Coordinates arrive as degrees times 10^7, so raw 473977418 becomes 47.3977418.
                Latitude = gps.Latitude / 1e7;
                Longitude = gps.Longitude / 1e7;
                NorthVelocity = Speed.FromMillimetersPerSecond(gps.NorthVelocity);
                EastVelocity = Speed.FromMillimetersPerSecond(gps.EastVelocity);
                VerticalVelocity = Speed.FromMillimetersPerSecond(gps.VerticalVelocity);
                GeoAltitude = Units.Length.FromMillimeters(gps.GeoAltitude);
                PositionAccuracy = Units.Length.FromMillimeters(gps.PositionAccuracy);
                VerticalAccuracy = Units.Length.FromMillimeters(gps.VerticalAccuracy);
                VelocityAccuracy = Speed.FromMillimetersPerSecond(gps.VelocityAccuracy);
            }
        }
    }

    public class AhrsSensorConverter
    {
        /// <summary>
        /// Array in the order roll, pitch, yaw/heading
        /// in range [-Pi, Pi], [-Pi/2 Pi/2], [-Pi Pi]
        /// </summary>
        public Angle[] Attitude { get; }

        /// <summary>
        /// in Gravity of Earth
        /// </summary>
        public Acceleration[] Acceleration { get; }

        /// <summary>
        /// Pitch, Roll and Yaw in degrees per second
        /// </summary>
        public AngularVelocity[] Rate { get; }

        public double[] Mag { get; }

        /// <summary>
        /// Roll can be in range [-180, 180], 
        /// Pitch can be in range [-90, 90], and
        /// Yaw can be in range [-180, 180]
        /// </summary>
        public Angle[] AttitudeOffset { get; }

        /// <summary>
        /// Converts a quaternion with q0 as the scalar part into roll, pitch and yaw using Atan2
        /// and Asin, whose radian results go straight to the Angle constructor. The identity
        /// quaternion (1, 0, 0, 0) gives three zero angles. If the quaternion is not normalized,
        /// the Asin argument can fall outside [-1, 1], and Math.Asin then returns NaN.
        /// </summary>
        static Angle[] ToEulerAngles(float q0, float q1, float q2, float q3)
        {
            return new Angle[]{
                new Angle(Math.Atan2(2f * (q0 * q1 + q2 * q3), 1f - 2f * (q1 * q1 + q2 * q2))),
                new Angle(Math.Asin(2 * (q0 * q2 - q1 * q3))),
                new Angle(Math.Atan2(2f * (q0 * q3 + q1 * q2), 1f - 2f * (q2 * q2 + q3 * q3)))};
        }

        public AhrsSensorConverter(AhrsSensorMessage ahrs)
        {
            // The message components are passed in the order W, Y, X, -Z, so the x and y
            // components are swapped and z is negated before the Euler conversion.
            Attitude = ToEulerAngles(ahrs.W, ahrs.Y, ahrs.X, -ahrs.Z);
            Acceleration = new Acceleration[3];
            // Accelerations arrive in thousandths of g: raw 1000 gives 1 g and raw -250 gives
            // -0.25 g; rates, magnetometer values and offsets below use the same divide-by-1000
            // scaling.
            Acceleration[0] = Units.Acceleration.FromG(ahrs.Accel[0] / 1000.0);
            Acceleration[1] = Units.Acceleration.FromG(ahrs.Accel[1] / 1000.0);
            Acceleration[2] = Units.Acceleration.FromG(ahrs.Accel[2] / 1000.0);
            Rate = new AngularVelocity[3];
            Rate[0] = AngularVelocity.FromDegreesPerSecond(ahrs.Rate[0] / 1000.0);
            Rate[1] = AngularVelocity.FromDegreesPerSecond(ahrs.Rate[1] / 1000.0);
            Rate[2] = AngularVelocity.FromDegreesPerSecond(ahrs.Rate[2] / 1000.0);
            Mag = new double[3];
            Mag[0] = ahrs.Mag[0] / 1000.0;
            Mag[1] = ahrs.Mag[1] / 1000.0;
            Mag[2] = ahrs.Mag[2] / 1000.0;
            AttitudeOffset = new Angle[3];
            AttitudeOffset[0] = Angle.FromDegrees(ahrs.AttitudeOffset[0] / 1000.0);
            AttitudeOffset[1] = Angle.FromDegrees(ahrs.AttitudeOffset[1] / 1000.0);
            AttitudeOffset[2] = Angle.FromDegrees(ahrs.AttitudeOffset[2] / 1000.0);
        }
    }

    public class BaroSensorConverter
    {
        /// <summary>
        /// Atmospheric pressure in hPa
        /// </summary>
        public Pressure Pressure { get; }
        public Length PressureAltitude { get; }
        public Temperature Temperature { get; }
        public BaroSensorConverter(BaroSensorMessage baro)
        {
            // Raw pressure is divided by 100 before it reaches the Pressure constructor, so raw
            // 101325 gives 1013.25; temperature below is scaled the same way.
            Pressure = new Pressure(baro.Pressure / 100.0);
            PressureAltitude = Length.FromMillimeters(baro.PressureAlt);
            Temperature = new Temperature(baro.Temperature / 100.0);
        }
    }
}
