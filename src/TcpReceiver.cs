/*
 * Receives GDL90 data over a TCP connection that the caller opens with ConnectAsync. ConnectAsync
 * raises OnConnect with the outcome and, on success, starts a receive loop on a fresh cancellation
 * token. The loop frames incoming bytes into messages and raises one event per message. It reports
 * a dropped connection through OnConnect(false) and other failures through OnError. Close cancels
 * the current token, and a later ConnectAsync builds a new client and token, so the receiver can
 * reconnect. Writes are serialized through a one-slot semaphore.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Gdl90
{
    public class TcpReceiver : StatefulReceiver
    {
        TcpClient tcpClient;
        CancellationTokenSource cancelSource;
        SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        bool debugEnable;
        public string Hostname { get; private set; }
        public int Port { get; private set; }
        public override bool Active
        {
            get
            {
                return tcpClient?.Connected ?? false;
            }
        }
        public override bool Connected
        {
            get
            {
                return Active;
            }
        }

        private readonly string debugCategory = "GDL90TcpRx";

        public TcpReceiver(string hostname, int port = 4000, bool debug = false)
        {
            cancelSource = new CancellationTokenSource();
            debugEnable = debug;

            Hostname = hostname;
            Port = port;
        }

        public override async void ConnectAsync()
        {
            // Only a client that is already connected is refused; a closed or failed one is
            // replaced by a new TcpClient.
            if (tcpClient?.Connected ?? false)
                throw new InvalidOperationException("Receiver already connected.");
            tcpClient = new TcpClient();
            cancelSource = new CancellationTokenSource();   // A new token, as Close cancels the last one
            try
            {
                await tcpClient?.ConnectAsync(Hostname, Port);
            }
            catch (SocketException)
            {
                OnConnect(new ConnectEventArgs(false));
                return;
            }
            OnConnect(new ConnectEventArgs(true));
            await Task.Run(() => { TcpReceiveAsync(cancelSource.Token); }); // Task rather than await to avoid hanging this method.
        }

        public override void Close()
        {
            cancelSource?.Cancel();
        }

        public override async void Write(byte[] data)
        {
            // Data written while disconnected is dropped without an error.
            if (!(tcpClient?.Connected ?? false))
                return;
            await sendLock.WaitAsync();     // One write at a time, in the order written
            try
            {
                await tcpClient.GetStream().WriteAsync(data, 0, data.Length);
            }
            catch (Exception e)
            {
                OnError(new ErrorEventArgs(e));
            }
            finally
            {
                sendLock.Release();
            }
        }

        async void TcpReceiveAsync(CancellationToken token)
        {
            List<byte> rxBuffer = new List<byte>();
            var buffer = new byte[64];
            TcpClient client = tcpClient;       // This loop's client: after Close, ConnectAsync makes a new one

            token.Register(() => tcpClient?.Close());       // Closes tcpClient on cancel, interrupting read callback

            try
            {
                while (!token.IsCancellationRequested)
                {
                    int c;
                    try
                    {
                        // A zero-byte read means the peer closed the connection. It is turned into
                        // an IOException so it takes the same path as a broken stream:
                        // OnConnect(false) and loop exit, not OnError.
                        c = await tcpClient.GetStream().ReadAsync(buffer, 0, 64, token);
                        if (c == 0)
                            throw new IOException("Connection closed by the remote end.");
                        rxBuffer.AddRange(buffer.SubArray(0, c));       // Receive buffer is bigger than c.
                    }
                    catch (IOException)
                    {
                        OnConnect(new ConnectEventArgs(false));
                        break;
                    }

                    var now = DateTime.UtcNow;

                    foreach (var message in Frame.ProcessBuffer(rxBuffer))
                        OnMessageReceived(new MessageRxEventArgs(message, now));
                }
            }
            catch (Exception e)
            {
                OnError(new ErrorEventArgs(e));
            }
            // The loop closes the client it captured at start, not whatever tcpClient holds by
            // then.
            client?.Close();
        }
    }
}
