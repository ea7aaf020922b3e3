using System;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Gdl90
{
    public class UdpReceiver : Receiver
    {
        UdpClient udpClient;
        CancellationTokenSource cancelSource;
        bool debugEnable;
        public string Hostname { get; set; } = "192.168.4.1";
        public int Port { get; private set; } = 4000;   // Default GDL90 UDP port
        public bool singleRemoteNodeMode;   // If true, accept only one remote node's messages. 
        public override bool Active
        {
            get
            {
                return udpClient != null;
            }
        }

        private readonly string debugCategory = "GDL90UdpRx";

        public UdpReceiver(int port = 4000, bool debug = false)
        {
            cancelSource = new CancellationTokenSource();
            debugEnable = debug;

            Port = port;
            try
            {
                udpClient = new UdpClient(port);
            }
            catch (Exception e)
            {
                throw e;
            }
            Task.Run(() => { UdpReceiveAsync(cancelSource.Token); }); // Task rather than await to avoid hanging this constructor.
        }

        public UdpReceiver(string hostname, int port = 4000, bool debug = false) : this(port, debug)
        {
            Hostname = hostname;
        }

        public override void Close()
        {
            cancelSource?.Cancel();
        }

        public void Write(byte[] data, string host, int port)
        {
            udpClient?.SendAsync(data, data.Length, host, port);
        }
        
        public override void Write(byte[] data)
        {
            Write(data, Hostname, Port);
        }

        async void UdpReceiveAsync(CancellationToken token)
        {
            List<byte> rxBuffer = new List<byte>();

            token.Register(() =>
            {
                try
                {
                    // Closes udpClient on cancel, interrupting read callback
                    udpClient?.Close();
                }
                catch (Exception)
                {
                    // Intentionally squelch exceptions - UDP Close probably doesn't work as expexted.
                }
            });

            try
            {
                while (!token.IsCancellationRequested)
                {
                    UdpReceiveResult r;
                    try
                    {
                        r = await udpClient.ReceiveAsync();
                    }
                    catch(Exception)
                    {
                        continue;   
                    }

                    var now = DateTime.UtcNow;

                    if (String.Equals(Hostname, "0.0.0.0"))     // In case hostname of remote end is unknown and unskippable rx of one node.
                        Hostname = r.RemoteEndPoint.Address.ToString();

                    if (!singleRemoteNodeMode || r.RemoteEndPoint.Address.ToString() == Hostname)
                    {
                        // RXed data is from any host node.
                        // In singleRemoteNodent Mode, rxed data is from Hostname.
                        rxBuffer.AddRange(r.Buffer);
                        foreach (var message in Frame.ProcessBuffer(rxBuffer))
                            OnMessageReceived(new MessageRxEventArgs(message, now));
                    }
                }
            }
            catch (Exception e)
            {
                OnError(new ErrorEventArgs(e));
            }
            udpClient?.Close();
            udpClient = null;
        }
    }
}
