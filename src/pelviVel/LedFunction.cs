/*
 * Byte bit flags that can be combined; Ignore occupies the top bit, apart from the others.
 */
using System;

namespace Gdl90.pelviVel
{
    [Flags]
    public enum LedFunction : byte
    {
        None = 0,
        Status = 0b1,
        AircraftPosition = 0b10,
        AircraftAnticollision = 0b100,
        Ignore = 0b10000000
    }
}
