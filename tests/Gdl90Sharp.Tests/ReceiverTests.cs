/*
 * Runs each receiver transport (UDP, TCP, serial, WebSocket, Bluetooth) against a peer that the
 * test opens itself. Frames built with Frame.FrameMessage go in one side, and the decoded messages
 * are compared byte for byte with what was framed. Receiver events land in the Events helper's
 * blocking queues, so assertions on the test thread wait at most Timeout milliseconds for work
 * done on the receiver's threads. Most tests close the receiver and peer in finally blocks, so a
 * failed assertion still releases sockets, ports and the socat process.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Gdl90;
using Xunit;

namespace Gdl90Sharp.Tests
{
    // Each receiver against a peer on 127.0.0.1 that the test starts and closes itself
    public class ReceiverTests
    {
        /// <summary>
        /// Milliseconds. This bounds every wait in these tests (event queues, accepts, socket
        /// reads, the socat link check and WebSocket cancellation), so a receiver that hangs fails
        /// the test instead of blocking the run.
        /// </summary>
        const int Timeout = 5000;

        /// <summary>
        /// The first data byte is the caller's tag, so two messages built here differ in content.
        /// 0x7E is the GDL 90 flag byte, so framing this data also crosses byte escaping on the way
        /// out and unescaping on receipt.
        /// </summary>
        static RawUatMessage Uat(byte tag)
        {
            return new RawUatMessage(Message.Id.UatRawLong, 0x010203, new byte[] { tag, 0x7E, 0x22 });
        }

        /// <summary>
        /// A message whose id differs from Uat's, used as the second message in two-message
        /// exchanges. The UDP stats test counts it under both its id and its subtype.
        /// </summary>
        static Gdl90.pelviVel.SolicitResponseMessage Solicit()
        {
            return new Gdl90.pelviVel.SolicitResponseMessage { RequestId = Message.Id.pelviVel, RequestSubtype = Gdl90.pelviVel.Message.Subtype.ConfigReport };
        }

        static int FreeTcpPort()
        {
            // Port 0 lets the OS choose a free port. The listener is stopped at once so that the
            // caller can bind the number it reported.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static int FreeUdpPort()
        {
            // Binding UDP port 0 on loopback yields a free port. The using block releases it
            // before the caller binds that number again.
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)client.Client.LocalEndPoint).Port;
        }

        // What a calling program hooks: the receiver's events, with bounded waits
        class Events
        {
            /// <summary>
            /// Filled on the receiver's threads by the handlers below and drained on the test
            /// thread. BlockingCollection makes that hand-off thread-safe and keeps the arrival
            /// order.
            /// </summary>
            readonly BlockingCollection<Message> messages = new BlockingCollection<Message>();
            /// <summary>
            /// One entry per ConnectEvent: true when connected, false for a failed or ended
            /// connection, in the order raised.
            /// </summary>
            readonly BlockingCollection<bool> connects = new BlockingCollection<bool>();

            public Events(Receiver receiver)
            {
                receiver.MessageReceivedEvent += (s, e) => messages.Add(e.Message);
                // Only StatefulReceiver raises ConnectEvent. For a UDP receiver this queue stays
                // empty, and Connected() would fail after Timeout.
                if (receiver is StatefulReceiver stateful)
                    stateful.ConnectEvent += (s, e) => connects.Add(e.Connected);
            }

            public Message Next()
            {
                // TryTake returns false when nothing is queued within Timeout, which fails the
                // test with this text instead of hanging it.
                Assert.True(messages.TryTake(out Message message, Timeout), "no message arrived");
                return message;
            }

            public bool Connected()
            {
                // Each call consumes one queued event, so the calls in a test must match the
                // ConnectEvents the receiver raises, in order.
                Assert.True(connects.TryTake(out bool connected, Timeout), "no ConnectEvent");
                return connected;
            }
        }

        class XorCrypto : IMessageCrypto
        {
            /// <summary>
            /// Reverses the XOR with 0x5A applied by the encrypted test: a plaintext 0x01 travels
            /// as 0x5B, and 0x5B ^ 0x5A gives 0x01 back. The first decrypted byte becomes the
            /// message id and the rest becomes the payload.
            /// </summary>
            public Message Decrypt(EncryptedMessage message)
            {
                byte[] plain = message.EncryptedPayload.Select(b => (byte)(b ^ 0x5A)).ToArray();
                return new Message { MessageId = (Message.Id)plain[0], Payload = plain.Skip(1).ToArray() };
            }

            public EncryptedMessage Encrypt(Message message)
            {
                throw new NotSupportedException();     // this caller only receives
            }
        }

        [Fact]
        public void UdpReceiverGetsItsOwnWritesAndCountsThem()
        {
            // The test expects writes to this address and port to come back to the same receiver
            // as received datagrams.
            var receiver = new UdpReceiver("127.0.0.1", FreeUdpPort());
            var events = new Events(receiver);
            try
            {
                var uat = Uat(1);
                var solicit = Solicit();
                receiver.Write(Frame.FrameMessage(uat));
                receiver.Write(Frame.FrameMessage(solicit));
                // Keyed by id so the test does not depend on the two datagrams arriving in write
                // order. The two ids differ, so ToDictionary meets no duplicate key.
                var received = new[] { events.Next(), events.Next() }.ToDictionary(m => m.MessageId);
                Assert.Equal(uat.ToArray(), received[Message.Id.UatRawLong].ToArray());
                Assert.Equal(solicit.ToArray(), received[Message.Id.pelviVel].ToArray());

                // Counters are indexed by message id and also by subtype, yet Total is 2, one per
                // message received.
                Assert.Equal(1, receiver.Stats[Message.Id.UatRawLong]);
                Assert.Equal(1, receiver.Stats[Message.Id.pelviVel]);
                Assert.Equal(1, receiver.Stats[Gdl90.pelviVel.Message.Subtype.SolicitResponse]);
                Assert.Equal(2, receiver.Stats.Total);
                // Reset clears the total and the subtype counters alike.
                receiver.Stats.Reset();
                Assert.Equal(0, receiver.Stats.Total);
                Assert.Equal(0, receiver.Stats[Gdl90.pelviVel.Message.Subtype.SolicitResponse]);
            }
            finally
            {
                receiver.Close();
            }
        }

        [Fact]
        public void UdpReceiverInSingleRemoteNodeModeDropsOtherNodes()
        {
            int port = FreeUdpPort();
            var receiver = new UdpReceiver("127.0.0.2", port) { singleRemoteNodeMode = true };
            var events = new Events(receiver);
            using (var other = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var node = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
            {
                try
                {
                    // Sent first, from 127.0.0.1. The test passes only if this frame raises no
                    // event and is not counted, leaving Total at 1.
                    byte[] dropped = Frame.FrameMessage(Uat(1));
                    var kept = Uat(2);
                    byte[] frame = Frame.FrameMessage(kept);
                    other.Send(dropped, dropped.Length, "127.0.0.1", port);
                    node.Send(frame, frame.Length, "127.0.0.1", port);
                    Assert.Equal(kept.ToArray(), events.Next().ToArray());
                    Assert.Equal(1, receiver.Stats.Total);
                }
                finally
                {
                    receiver.Close();
                }
            }
        }

        [Fact]
        public void EncryptedMessageIsDecryptedBeforeItIsRaisedAndCounted()
        {
            var receiver = new UdpReceiver("127.0.0.1", FreeUdpPort()) { MessageCrypto = new XorCrypto() };
            var events = new Events(receiver);
            try
            {
                var uat = Uat(3);
                // The plaintext is the id byte followed by the payload, with each byte XORed with
                // 0x5A; XorCrypto.Decrypt reverses this.
                byte[] secret = new[] { (byte)uat.MessageId }.Concat(uat.Payload).Select(b => (byte)(b ^ 0x5A)).ToArray();
                // A leading zero byte comes before the ciphertext. The test expects the decrypted
                // UAT message to be raised, not an Encrypted one.
                var encrypted = new Message { MessageId = Message.Id.Encrypted, Payload = new byte[] { 0 }.Concat(secret).ToArray() };
                receiver.Write(Frame.FrameMessage(encrypted));

                Message received = events.Next();
                Assert.Equal(Message.Id.UatRawLong, received.MessageId);
                Assert.Equal(uat.Payload, received.Payload);
                // Counted under the decrypted id, while the Encrypted counter stays at zero.
                Assert.Equal(1, receiver.Stats[Message.Id.UatRawLong]);
                Assert.Equal(0, receiver.Stats[Message.Id.Encrypted]);
            }
            finally
            {
                receiver.Close();
            }
        }

        [Fact]
        public async Task TcpReceiverConnectsReceivesAStreamAndWrites()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The test plays the device: it listens, and the receiver dials out to it.
            var receiver = new TcpReceiver("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            var events = new Events(receiver);
            TcpClient device = null;
            try
            {
                // Not awaited. The connection is observed through the accepted socket and the
                // ConnectEvent instead.
                receiver.ConnectAsync();
                // WaitAsync throws TimeoutException if the receiver never connects, failing the
                // test.
                device = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromMilliseconds(Timeout));
                Assert.True(events.Connected());

                NetworkStream stream = device.GetStream();
                var first = Uat(1);
                var second = Solicit();
                byte[] a = Frame.FrameMessage(first);
                byte[] b = Frame.FrameMessage(second);
                // The first frame is split after byte 4 with a pause between the parts, so the
                // receiver must join one frame across separate reads. The rest of it and the whole
                // second frame may then arrive in a single read.
                stream.Write(a, 0, 4);
                Thread.Sleep(100);
                stream.Write(a, 4, a.Length - 4);
                stream.Write(b, 0, b.Length);
                Assert.Equal(first.ToArray(), events.Next().ToArray());
                Assert.Equal(second.ToArray(), events.Next().ToArray());

                byte[] sent = Frame.FrameMessage(Uat(2));
                receiver.Write(sent);
                byte[] got = new byte[sent.Length];
                // ReadExactly loops until the buffer is full, and ReadTimeout makes a missing
                // write throw instead of blocking.
                stream.ReadTimeout = Timeout;
                stream.ReadExactly(got);
                Assert.Equal(sent, got);

                // Closed, it connects again; then the device closes the connection
                receiver.Close();
                // The next queued ConnectEvent must be true, so closing the connected receiver
                // must not have queued a false before this reconnect.
                receiver.ConnectAsync();
                device.Dispose();
                device = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromMilliseconds(Timeout));
                Assert.True(events.Connected());
                device.GetStream().Write(b, 0, b.Length);
                Assert.Equal(second.ToArray(), events.Next().ToArray());
                device.Dispose();
                // The device closing the connection is expected to raise ConnectEvent false.
                Assert.False(events.Connected());
            }
            finally
            {
                receiver.Close();
                device?.Dispose();
                listener.Stop();
            }
        }

        [Fact]
        public void SerialReceiverReceivesAndWritesOverAPseudoTerminal()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string a = Path.Combine(dir, "A");
            string b = Path.Combine(dir, "B");
            // socat joins two pseudo terminals in raw mode without echo and links them at A and B,
            // so bytes written to one come out of the other. With -d -d it logs to stderr.
            var start = new ProcessStartInfo("socat", $"-d -d pty,raw,echo=0,link={a} pty,raw,echo=0,link={b}") { RedirectStandardError = true };
            Process socat = Process.Start(start);
            // stderr is redirected, so it is read asynchronously to keep a full pipe from stalling
            // socat.
            socat.BeginErrorReadLine();
            SerialReceiver receiver = null;
            SerialPort device = null;
            try
            {
                // socat creates the links some time after it starts, so wait for both before
                // opening either.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(a) && File.Exists(b), Timeout));
                receiver = new SerialReceiver(a, 115200);
                var events = new Events(receiver);
                device = new SerialPort(b, 115200) { ReadTimeout = Timeout };
                device.Open();

                var first = Uat(1);
                var second = Solicit();
                byte[] frames = Frame.FrameMessage(first).Concat(Frame.FrameMessage(second)).ToArray();
                device.Write(frames, 0, frames.Length);
                Assert.Equal(first.ToArray(), events.Next().ToArray());
                Assert.Equal(second.ToArray(), events.Next().ToArray());

                byte[] sent = Frame.FrameMessage(Uat(2));
                receiver.Write(sent);
                byte[] got = new byte[sent.Length];
                // SerialPort.Read may return fewer bytes than requested, so loop until the frame
                // is complete; ReadTimeout throws if nothing arrives.
                for (int n = 0; n < got.Length; )
                    n += device.Read(got, n, got.Length - n);
                Assert.Equal(sent, got);
            }
            finally
            {
                receiver?.Close();
                device?.Close();
                socat.Kill();
                // socat runs until killed. Waiting for its exit makes sure it is gone before the
                // directory holding its links is deleted.
                socat.WaitForExit();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public async Task WebSocketReceiverConnectsReceivesAndWrites()
        {
            int port = FreeTcpPort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var receiver = new WebSocketReceiver($"ws://127.0.0.1:{port}/");
            var events = new Events(receiver);
            WebSocket device = null;
            // One token covers the whole test. It cancels Timeout ms after creation, so every
            // await below shares that budget.
            var cancel = new CancellationTokenSource(Timeout);
            try
            {
                // The wait for the receiver's HTTP upgrade request starts before ConnectAsync; the
                // context is then accepted as a WebSocket.
                var context = listener.GetContextAsync();
                receiver.ConnectAsync();
                device = (await (await context.WaitAsync(cancel.Token)).AcceptWebSocketAsync(null)).WebSocket;
                Assert.True(events.Connected());

                var first = Uat(1);
                var second = Solicit();
                foreach (var message in new Message[] { first, second })
                    await device.SendAsync(Frame.FrameMessage(message), WebSocketMessageType.Binary, true, cancel.Token);
                Assert.Equal(first.ToArray(), events.Next().ToArray());
                Assert.Equal(second.ToArray(), events.Next().ToArray());

                byte[] sent = Frame.FrameMessage(Uat(2));
                receiver.Write(sent);
                // 64 bytes leaves room for the small UAT frame. The test expects the frame in a
                // single WebSocket message, so only the first result.Count bytes are compared.
                byte[] got = new byte[64];
                var result = await device.ReceiveAsync(new ArraySegment<byte>(got), cancel.Token);
                Assert.Equal(sent, got.Take(result.Count));

                // Closed, it connects again; then the device closes the connection
                receiver.Close();
                // A new context wait is needed for the second upgrade request.
                context = listener.GetContextAsync();
                receiver.ConnectAsync();
                device.Dispose();
                device = (await (await context.WaitAsync(cancel.Token)).AcceptWebSocketAsync(null)).WebSocket;
                Assert.True(events.Connected());
                await device.SendAsync(Frame.FrameMessage(first), WebSocketMessageType.Binary, true, cancel.Token);
                Assert.Equal(first.ToArray(), events.Next().ToArray());
                // Closing the output side from the device is expected to raise ConnectEvent false.
                await device.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, cancel.Token);
                Assert.False(events.Connected());
            }
            finally
            {
                receiver.Close();
                device?.Dispose();
                listener.Close();
            }
        }

        [Fact]
        public void WebSocketReceiverClosedWhileConnectingSaysFalse()
        {
            var silent = new TcpListener(IPAddress.Loopback, 0);     // takes the connection, never answers the upgrade
            silent.Start();
            var receiver = new WebSocketReceiver($"ws://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/");
            var events = new Events(receiver);
            try
            {
                receiver.ConnectAsync();
                // Closed right after ConnectAsync, while the upgrade is still unanswered; the
                // pending attempt must end with ConnectEvent false.
                receiver.Close();
                Assert.False(events.Connected());
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void BluetoothReceiverGetsItsWritesBackAsNotifications()
        {
            // The test expects a write through this device to come back as a notification raised
            // through MessageReceivedEvent.
            var receiver = new BluetoothReceiver("BluetoothLE#loopback");
            var events = new Events(receiver);
            receiver.ConnectAsync();
            Assert.True(events.Connected());
            // Active is true while connected and false after Close.
            Assert.True(receiver.Active);

            var uat = Uat(1);
            receiver.Write(Frame.FrameMessage(uat));
            Assert.Equal(uat.ToArray(), events.Next().ToArray());

            receiver.Close();
            Assert.False(receiver.Active);
        }

        [Theory]
        [InlineData("tcp")]
        [InlineData("websocket")]
        [InlineData("bluetooth")]
        public void ConnectEventSaysFalseWhenNoDeviceAnswers(string kind)
        {
            int port = FreeTcpPort();
            // Nothing listens on the released port, so the TCP and WebSocket attempts are refused.
            // Bluetooth is given an empty device id.
            StatefulReceiver receiver = kind == "tcp" ? new TcpReceiver("127.0.0.1", port)
                : kind == "websocket" ? (StatefulReceiver)new WebSocketReceiver($"ws://127.0.0.1:{port}/")
                : new BluetoothReceiver("");
            var events = new Events(receiver);
            receiver.ConnectAsync();
            // A failed attempt raises ConnectEvent false and leaves Connected false.
            Assert.False(events.Connected());
            Assert.False(receiver.Connected);
            receiver.Close();
        }
    }
}
