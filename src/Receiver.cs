/*
 * Abstract base for message sources. Subclasses report each message through OnMessageReceived,
 * which decrypts encrypted messages when MessageCrypto is set, updates Stats and then raises
 * MessageReceivedEvent. StatefulReceiver adds a Connected state and a connect event for sources
 * that work over a connection.
 */
using System;

namespace Gdl90
{
    public abstract class Receiver
    {
        public event EventHandler<MessageRxEventArgs> MessageReceivedEvent;
        public event EventHandler<ErrorEventArgs> ErrorEvent;

        public abstract bool Active { get; }

        public virtual IMessageCrypto MessageCrypto { get; set; }

        protected void OnMessageReceived(MessageRxEventArgs args)
        {
            Message message = args.Message;
            // With no MessageCrypto, encrypted messages pass through still encrypted; when a
            // message is replaced, the original timestamp is kept, and Stats counts the decrypted
            // message.
            if (message.MessageId == Message.Id.Encrypted && MessageCrypto != null)
                args = new MessageRxEventArgs(MessageCrypto.Decrypt(new EncryptedMessage(message)), args.Timestamp);
            Stats.Increment(args.Message);
            MessageReceivedEvent?.Invoke(this, args);
        }
        protected void OnError(ErrorEventArgs args) { ErrorEvent?.Invoke(this, args); }

        public Stats Stats { get; } = new Stats();

        public abstract void Close();
        public abstract void Write(byte[] data);
    }
    public abstract class StatefulReceiver : Receiver
    {
        public event EventHandler<ConnectEventArgs> ConnectEvent;
        protected void OnConnect(ConnectEventArgs args) { ConnectEvent?.Invoke(this, args); }

        public abstract bool Connected { get; }
        public abstract void ConnectAsync();
    }
}
