/*
 * Test message carrying the IRP disable and reply repeat protection disable flags in a three-byte
 * payload.
 */
namespace Gdl90.Mode5.Test
{
    public class IRPDisables : TestMessage
    {
        public bool irpDisabled;
        public bool replyRepeatProtectionDisable;

        public IRPDisables() : base()
        {
            MessageSubtype = SubType.IRP_DISABLE;
            MessageVersion = 1;

        }
        public IRPDisables(TestMessage message) : base(message)
        {
        }

        public override byte[] mode5TestPayload
        {
            get
            {
                // The two flags go in bytes 0 and 2 as 1 or 0, and the middle byte is always zero.
                return new System.Collections.Generic.List<byte>{irpDisabled? (byte) 1: (byte) 0,0, replyRepeatProtectionDisable? (byte) 1:(byte) 0}.ToArray();
            }
        }
    }

}
