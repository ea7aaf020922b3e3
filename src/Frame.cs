/*
 * Implements byte-stuffed framing: a flag byte marks each end of a frame, and any flag or escape
 * byte inside a frame is sent as the escape byte followed by the original byte XORed with 0x20.
 * FrameMessage refreshes a message's CRC and wraps it for sending. ProcessBuffer pulls complete
 * frames out of a growing receive buffer, destuffs them, drops any that fail Message.Verify and
 * builds Message objects from the rest.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gdl90
{
    public class Frame
    {
        internal const byte FlagByte = 0x7E;
        internal const byte EscapeByte = 0x7D;
        internal const byte StuffByte = 0x20;

        /// <summary>
        /// Reverses the stuffing, so 7D 5E becomes 7E; an escape byte at the very end, with nothing
        /// after it, is dropped.
        /// </summary>
        public static byte[] DestuffFrame(byte[] frame)
        {
            List<byte> output = new List<byte>();
            bool stuffNext = false;
            foreach (byte b in frame)
            {
                if (stuffNext)
                {
                    output.Add((byte)(b ^ Frame.StuffByte));
                    stuffNext = false;
                }
                else
                {
                    if (b == Frame.EscapeByte)
                    {
                        stuffNext = true;
                    }
                    else
                    {
                        output.Add(b);
                    }
                }
            }
            return output.ToArray();
        }
        public static byte[] FrameMessage(Message message)
        {
            // The CRC has to be updated before ToArray, so that the stuffed bytes carry the
            // current checksum.
            message.UpdateCrc();
            List<byte> output = new List<byte>(message.Length);
            output.Add(Frame.FlagByte);
            byte[] mesg = message.ToArray();
            foreach (byte b in mesg)
            {
                if (b == Frame.FlagByte || b == Frame.EscapeByte)
                {
                    output.Add(Frame.EscapeByte);
                    output.Add((byte)(b ^ Frame.StuffByte));
                }
                else
                {
                    output.Add(b);
                }
            }
            output.Add(Frame.FlagByte);
            return output.ToArray();
        }
        /// <summary>
        /// Consumes the buffer in place. Afterwards only the bytes from the opening flag of an
        /// unterminated frame onward remain, or nothing if no flag is left, so new data can be
        /// appended and the call repeated.
        /// </summary>
        public static List<Message> ProcessBuffer(List<byte> buffer)
        {
            List<byte[]> result = new List<byte[]>();
            int n = 0;
            do
            {
                int i = buffer.FindIndex(n, d => d == Frame.FlagByte);
                if (i == -1)
                {
                    buffer.Clear();
                    break;
                }
                int j = buffer.FindIndex(i + 1, d => d == Frame.FlagByte);
                if (j == -1)
                {
                    buffer.RemoveRange(0, i);
                    break;
                }
                // Two flags in a row enclose no data, so the second flag is treated as the start
                // of the next frame.
                if (j == i + 1)
                { // adjacent flag bytes
                    n = j;
                    continue;
                }
                result.Add(buffer.GetRange(i + 1, j - i - 1).ToArray());
                n = j + 1;
            } while (true);
            return result.Select(d => DestuffFrame(d)).Where(d => Message.Verify(d)).Select(d => new Message(d)).ToList();
        }
    }
}
