/*
 * Test message that sets the crypto source as a single flag byte, using the same two bits that
 * GetCryptoSource decodes.
 */
namespace Gdl90.Mode5.Test
{
    public class SetCryptoSource : TestMessage
    {
        public ushort rrdValue;
        public bool internalCryptoEnabled;
        public bool internalCryptoCVIMode;

        public SetCryptoSource() : base()
        {
            MessageSubtype = SubType.SET_CRYPTO_MODE;
            MessageVersion = 1;

        }
        public SetCryptoSource(TestMessage message) : base(message)
        {
        }

        public override byte[] mode5TestPayload
        {
            get
            {
                var data = new System.Collections.Generic.List<byte>{};
                byte b = 0;
                // Bit 0 holds internalCryptoEnabled and bit 1 holds internalCryptoCVIMode. Both
                // set gives 0x03, and CVI mode alone gives 0x02.
                b = internalCryptoEnabled? (byte) 1:(byte) 0;
                b |= internalCryptoCVIMode? (byte) 2:(byte) 0;
                data.Add(b);
                return data.ToArray();
            }
        }
    }

}
