/*
 * Small array and byte-order helpers: one copies a slice out of an array, and the others reverse
 * the byte order of 16-bit and 32-bit integers, signed or unsigned.
 */
using System;

namespace Gdl90
{
    internal static class ExtensionMethods
    {
        public static T[] SubArray<T>(this T[] data, int start, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, start, result, 0, length);
            return result;
        }
        public static ushort Endian(this ushort data) { return (ushort)(data << 8 | data >> 8); }
        public static short Endian(this short data) { return (short)((ushort)data).Endian(); }
        public static uint Endian(this uint data)
        {
            ushort high = (ushort)(data >> 16);
            // Swaps the two 16-bit halves and byte-swaps each one, so 0x11223344 becomes
            // 0x44332211.
            return (uint)((ushort)(data & 0xFFFF)).Endian() << 16 | high.Endian();
        }
        public static int Endian(this int data) { return (int)((uint)data).Endian(); }
    }
}
