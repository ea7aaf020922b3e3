/*
 * Base for Mode 5 test messages. Reading Payload puts a subtype byte and a version byte ahead of
 * the subclass's mode5TestPayload. Assigning Payload takes those two bytes off and hands the rest
 * to mode5TestPayload. Each subclass sets its own subtype and version in its constructor.
 */
namespace Gdl90.Mode5.Test
{
    public class TestMessage : Gdl90.Message
    {
        public enum SubType : byte
        {
            RRD_OVERRIDE = 0,
            SET_CRYPTO_MODE,
            GET_CRYPTO_MODE,
            IRP_DISABLE,
            TEST_MODES,
            DIVERSITY_OVERRIDE_UNLIMITED
        };
        public SubType MessageSubtype { get; set; }
        public byte MessageVersion;
        public virtual byte[] mode5TestPayload { get; set; }

        public TestMessage(Gdl90.Message message)
            : base(message.ToArray())
        {
        }

        public TestMessage()
        {
            MessageId = Gdl90.Message.Id.Mode5_Test;
        }

        public override byte[] Payload
        {
            get
            {
                var data = new System.Collections.Generic.List<byte>{(byte) MessageSubtype,MessageVersion};
                // On a plain TestMessage the test payload is null until it is assigned, and
                // AddRange throws ArgumentNullException on null.
                data.AddRange(mode5TestPayload);
                return data.ToArray();
            }
            set
            {
                MessageSubtype = (SubType)value[0];
                // A value shorter than two bytes throws here. For example, 02 01 03 gives subtype
                // GET_CRYPTO_MODE, version 1 and a test payload of 03.
                MessageVersion = value[1];
                // This takes the subtype and version -- the first two bytes -- out.
                mode5TestPayload = value.SubArray(2,value.Length-2);
            }

        }

    }
}
