namespace Gdl90.Util
{
    /// <summary>
    /// The GDL 90 CRC-16: polynomial 0x1021, start value 0, in the table form of the GDL 90 Data Interface Specification.
    /// </summary>
    internal static class Crc
    {
        private static readonly ushort[] table = CreateTable();

        private static ushort[] CreateTable()
        {
            ushort[] t = new ushort[256];
            for (int i = 0; i < 256; i++)
            {
                ushort crc = (ushort)(i << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc << 1) ^ ((crc & 0x8000) != 0 ? 0x1021 : 0));
                t[i] = crc;
            }
            return t;
        }

        // CRC of the first length bytes of data
        public static ushort Compute(byte[] data, int length)
        {
            ushort crc = 0;
            for (int i = 0; i < length; i++)
                crc = (ushort)(table[crc >> 8] ^ (crc << 8) ^ data[i]);
            return crc;
        }
    }
}
