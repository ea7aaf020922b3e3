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
            if (tcpClient?.Connected ?? false)
                throw new InvalidOperationException("Receiver already connected.");
            tcpClient = new TcpClient();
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

        public override void Write(byte[] data)
        {
            if (tcpClient?.Connected ?? false)
                tcpClient?.GetStream().WriteAsync(data, 0, data.Length);
        }

        async void TcpReceiveAsync(CancellationToken token)
        {
            List<byte> rxBuffer = new List<byte>();
            var buffer = new byte[64];

            token.Register(() => tcpClient?.Close());       // Closes tcpClient on cancel, interrupting read callback

            try
            {
                while (!token.IsCancellationRequested)
                {
                    int c;
                    try
                    {
                        c = await tcpClient.GetStream().ReadAsync(buffer, 0, 64, token);
                        rxBuffer.AddRange(buffer.SubArray(0, c));       // Receive buffer is bigger than c.
                    }
                    catch (IOException)
                    {
                        OnConnect(new ConnectEventArgs(false));
                        continue;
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
            tcpClient?.Close();
        }
    }
}
