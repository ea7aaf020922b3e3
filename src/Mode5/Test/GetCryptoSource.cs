/*
 * Handles the crypto source test message. Reading the test payload yields no bytes. Assigning it
 * decodes bit 0 into internalCryptoEnabled and bit 1 into internalCryptoCVIAuto.
 */
namespace Gdl90.Mode5.Test
{
    public class GetCryptoSource : TestMessage
    {
        public ushort rrdValue;
        public bool internalCryptoEnabled;
        public bool internalCryptoCVIAuto;

        public GetCryptoSource() : base()
        {
            MessageSubtype = SubType.GET_CRYPTO_MODE;
            MessageVersion = 1;

        }

        public GetCryptoSource(TestMessage message) : base(message)
        {
        }

        // Two response bits only
        public override byte[] mode5TestPayload
        {
            // Bit 0 = Internal Crypto enabled
            // Bit 1 = CVI Auto
            get
            {
                var data = new System.Collections.Generic.List<byte>{};
                return data.ToArray();
            }
            set
            {
                byte index = 0;
                // Only byte 0 is read, and any other bits or bytes are ignored. An empty array
                // throws IndexOutOfRangeException. For example, 0x03 sets both flags and 0x02 sets
                // only CVI auto.
                internalCryptoEnabled = (value[index] & 1) > 0;
                internalCryptoCVIAuto = (value[index] & 2) > 0;
            }
        }
    }

}
