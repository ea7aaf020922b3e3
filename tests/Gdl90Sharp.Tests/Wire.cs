using System.Collections.Generic;
using System.Linq;
using Gdl90;

namespace Gdl90Sharp.Tests
{
    // A message's way between a device and a calling program: Frame.FrameMessage, then Frame.ProcessBuffer
    static class Wire
    {
        public static Message Send(Message message)
        {
            return Frame.ProcessBuffer(new List<byte>(Frame.FrameMessage(message))).Single();
        }

        // What a device sends: its id and payload bytes
        public static Message Receive(Message.Id id, params byte[] payload)
        {
            return Send(new Message { MessageId = id, Payload = payload });
        }

        public static byte[] Join(params IEnumerable<byte>[] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }
    }
}
