/*
 * Checks Frame against known bytes: decoding the specification's heartbeat frame, and stuffing a
 * raw UAT message whose body and CRC contain the flag byte 0x7E and the escape byte 0x7D. It also
 * checks that a frame with a wrong CRC is dropped and that a frame cut right after an escape is
 * held until the rest arrives.
 */
using System.Collections.Generic;
using System.Linq;
using Gdl90;
using Xunit;

namespace Gdl90Sharp.Tests
{
    public class FrameTests
    {
        // The heartbeat frame of the GDL 90 Data Interface Specification
        static readonly byte[] HeartbeatFrame = { 0x7E, 0x00, 0x81, 0x41, 0xDB, 0xD0, 0x08, 0x02, 0xB3, 0x8B, 0x7E };

        // Its bytes hold 0x7E and 0x7D, and so does its CRC (0x647D)
        static RawUatMessage StuffedMessage()
        {
            return new RawUatMessage(Message.Id.UatRawBasic, 0x030201, new byte[] { 0x7E, 0x7D, 0x51 });
        }

        [Fact]
        public void HeartbeatDecodesAndStuffedMessageRoundTrips()
        {
            var buffer = new List<byte>(HeartbeatFrame);
            var heartbeat = new HeartbeatMessage(Frame.ProcessBuffer(buffer).Single());
            Assert.True(heartbeat.GpsPositionValid);
            Assert.True(heartbeat.UatInitalized);
            Assert.True(heartbeat.UtcOk);
            // ProcessBuffer removes the bytes of the frame it consumed.
            Assert.Empty(buffer);

            var message = StuffedMessage();
            byte[] frame = Frame.FrameMessage(message);
            // Each 0x7E or 0x7D inside the frame becomes 0x7D followed by the byte XOR 0x20;
            // address 0x030201 goes out low byte first, and CRC 0x647D goes out as 7D 5D 64.
            Assert.Equal(new byte[] { 0x7E, 0x1E, 0x01, 0x02, 0x03, 0x7D, 0x5E, 0x7D, 0x5D, 0x51, 0x7D, 0x5D, 0x64, 0x7E }, frame);
            Assert.Equal(message.ToArray(), Frame.ProcessBuffer(new List<byte>(frame)).Single().ToArray());
        }

        [Fact]
        public void WrongCrcIsDroppedAndCutFrameWaitsForItsRest()
        {
            byte[] bad = (byte[])HeartbeatFrame.Clone();
            // Byte 8 is the CRC's low byte, 0xB3.
            bad[8] ^= 0x01;
            Assert.Empty(Frame.ProcessBuffer(new List<byte>(bad)));

            var message = StuffedMessage();
            byte[] frame = Frame.FrameMessage(message);
            // The first six bytes, 7E 1E 01 02 03 7D, end on an escape, so nothing is returned and
            // all six stay buffered.
            var buffer = new List<byte>(frame.Take(6));     // cut just after an escape byte
            Assert.Empty(Frame.ProcessBuffer(buffer));
            Assert.Equal(6, buffer.Count);
            buffer.AddRange(frame.Skip(6));
            Assert.Equal(message.ToArray(), Frame.ProcessBuffer(buffer).Single().ToArray());
        }
    }
}
