/*
 * Pairs a received message with the time it was received, and uses the current UTC time when no
 * time is supplied.
 */
using System;

namespace Gdl90
{
    public class MessageRxEventArgs : EventArgs
    {
        public MessageRxEventArgs(Message message, DateTime timestamp)
        {
            Message = message;
            Timestamp = timestamp;
        }
        public MessageRxEventArgs(Message message)
            : this(message, DateTime.UtcNow)
        { }
        public Message Message { get; }
        public DateTime Timestamp { get; }
    }
}
