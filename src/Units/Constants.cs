/*
 * Shared conversion factors for the unit structs, kept as static readonly fields.
 */
using System;
namespace Units
{
    internal static class Constants
    {
        internal static readonly double MetersPerFoot = 0.3048;
        internal static readonly double MetersPerNauticalMile = 1852d;
        /// <summary>
        /// The g value that Acceleration multiplies and divides by.
        /// </summary>
        internal static readonly double MetersPerSecondSquaredPerG = 9.81;
        internal static readonly double SecondsPerMinute = 60.0;
        internal static readonly double MinutesPerHour = 60.0;
        /// <summary>
        /// 3600, built from the two factors above; Speed uses it for knots.
        /// </summary>
        internal static readonly double SecondsPerHour = SecondsPerMinute * MinutesPerHour;
        internal static readonly double RadiansPerDeg = 0.017453292519943295;
        internal static readonly double RadiansPerCircle = 2 * Math.PI;
    }
}
