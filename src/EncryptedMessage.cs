/*
 * Represents a message whose payload splits into one leading reserved byte followed by encrypted
 * bytes, built from another message's raw bytes.
 */
namespace Gdl90
{
    using System;
    using System.Linq;

    public class EncryptedMessage : Message
    {
        public byte Reserved { get; set; }

        public byte[] EncryptedPayload { get; set; }

        public EncryptedMessage(Message message) : base(message.ToArray())
        { }

        public override byte[] Payload
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                // The payload must hold at least one byte.
                Reserved = value[0];
                EncryptedPayload = value.SubArray(1, value.Length - 1);
            }
        }
    }
}
