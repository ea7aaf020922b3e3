// Stand-in for the Windows Bluetooth LE API's buffers (Windows.Storage.Streams): byte arrays.
// Only what Gdl90.BluetoothReceiver calls is here; see README.md.
using System;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal class ByteBuffer : IBuffer
    {
        internal ByteBuffer(byte[] data)
        {
            Data = data;
        }

        internal byte[] Data { get; }
        public uint Length { get { return (uint)Data.Length; } }
    }

    public class DataReader
    {
        private readonly byte[] data;
        private int position;

        private DataReader(byte[] data)
        {
            this.data = data;
        }

        public static DataReader FromBuffer(IBuffer buffer)
        {
            // Only buffers made by this stub's DataWriter work here; any other IBuffer throws
            // InvalidCastException, unlike Windows, which reads any IBuffer.
            return new DataReader(((ByteBuffer)buffer).Data);
        }

        public void ReadBytes(byte[] value)
        {
            Array.Copy(data, position, value, 0, value.Length);
            position += value.Length;
        }
    }

    public class DataWriter
    {
        private byte[] data = new byte[0];

        public void WriteBytes(byte[] value)
        {
            int length = data.Length;
            Array.Resize(ref data, length + value.Length);
            Array.Copy(value, 0, data, length, value.Length);
        }

        public IBuffer DetachBuffer()
        {
            IBuffer buffer = new ByteBuffer(data);
            data = new byte[0];
            return buffer;
        }
    }
}
