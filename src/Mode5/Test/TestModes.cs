/*
 * Test message that selects split mode. Its payload is one byte, 1 when splitMode is set and 0
 * otherwise, placed after TestMessage's subtype and version bytes.
 */
namespace Gdl90.Mode5.Test
{
    public class TestModes : TestMessage
    {
        public bool splitMode;

        public TestModes() : base()
        {
            MessageSubtype = SubType.TEST_MODES;
            MessageVersion = 1;

        }
        public TestModes(TestMessage message) : base(message)
        {
        }

        public override byte[] mode5TestPayload
        {
            get
            {
                var data = new System.Collections.Generic.List<byte>{};
                data.Add(splitMode? (byte) 1:(byte) 0);
                return data.ToArray();
            }
        }
    }

}
