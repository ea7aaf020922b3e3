/*
 * Declares a contract pairing decryption of an EncryptedMessage with encryption of a Message.
 */
namespace Gdl90
{
    public interface IMessageCrypto
    {
        Message Decrypt(EncryptedMessage message);
        EncryptedMessage Encrypt(Message message);
    }
}
