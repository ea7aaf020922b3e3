/*
 * Test message that overrides the RRD value. Its three-byte payload holds rrdValue low byte first,
 * then the enable flag.
 */
namespace Gdl90.Mode5.Test
{
    public class RRDOverride : TestMessage
    {
        public ushort rrdValue;
        public bool rrdOverrideEnabled;

        public RRDOverride() : base()
        {
            MessageSubtype = SubType.RRD_OVERRIDE;
            MessageVersion = 1;

        }
        public RRDOverride(TestMessage message) : base(message)
        {
        }

        public override byte[] mode5TestPayload
        {
            get
            {
                var data = new System.Collections.Generic.List<byte> ();
                // For example, rrdValue 0x0102 with the override enabled gives the bytes 02 01 01.
                data.Add((byte) (rrdValue &0xFF));
                data.Add((byte)((rrdValue >> 8) & 0xFF));
                data.Add(rrdOverrideEnabled?(byte) 1: (byte) 0);
                return data.ToArray();
            }
        }
    }

}
