/*
 * Test message that turns diversity override unlimited on or off. Its test payload is one byte, 1
 * when enabled and 0 otherwise, placed after the subtype and version that TestMessage prepends.
 */
namespace Gdl90.Mode5.Test
{
    public class DiversityOverrideUnlimited : TestMessage
    {
        public bool DiversityOverrideUnlimitedEnabled;

        public DiversityOverrideUnlimited() : base()
        {
            MessageSubtype = SubType.DIVERSITY_OVERRIDE_UNLIMITED;
            MessageVersion = 1;

        }
        public DiversityOverrideUnlimited(TestMessage message) : base(message)
        {
        }

        public override byte[] mode5TestPayload
        {
            get
            {
                return new System.Collections.Generic.List<byte>{DiversityOverrideUnlimitedEnabled? (byte) 1:(byte) 0}.ToArray();
            }
        }
    }

}
