/*
 * Connects a ClientWebSocket to a URL, then runs a receive loop on a background task. The loop
 * gathers bytes, pulls messages out with Frame.ProcessBuffer and raises them as events. Write
 * sends binary frames one at a time under a semaphore. Close cancels the current token, whose
 * registered callback aborts the socket and ends the loop. Each ConnectAsync makes a fresh socket
 * and token, so a closed receiver can connect again, and it reports the result only through
 * OnConnect.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Gdl90
{
    public class WebSocketReceiver : StatefulReceiver
    {
        /// <summary>
        /// A null socket gives false, since null equals neither state.
        /// </summary>
        public override bool Active { get { return webSocket?.State == WebSocketState.Open || webSocket?.State == WebSocketState.Connecting; } }
        public override bool Connected { get { return Active; } }

        public WebSocketReceiver(string url, bool debug = false)
            : base()
        {
            debugEnable = debug;
            uri = new Uri(url);
            cancelSource = new CancellationTokenSource();
        }
        public override async void ConnectAsync()
        {
            // Connecting again is allowed from any state other than Open.
            if (webSocket?.State == WebSocketState.Open)
                throw new InvalidOperationException("Receiver already connected.");
            webSocket = new ClientWebSocket();
            cancelSource = new CancellationTokenSource();   // A new token, as Close cancels the last one
            try
            {
                await webSocket.ConnectAsync(uri, cancelSource.Token);
                // Polls the state up to ten times, one second apart, blocking the thread; the loop
                // stops early once the socket is Open.
                for (int i = 0; i < 10; i++)
                    if (webSocket.State == WebSocketState.Open)
                        break;
                    else
                        System.Threading.Thread.Sleep(1000);
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)     // Failed, or closed while connecting
            {
                OnConnect(new ConnectEventArgs(false));
                return;
            }
            OnConnect(new ConnectEventArgs(true));
            // The loop gets the current token, so the next Close ends this loop.
            await Task.Run(() => WebSocketReceiveAsync(cancelSource.Token));
        }
        public override void Close()
        {
            // Cancelling also cancels any send that is waiting on the same token.
            cancelSource?.Cancel();
        }
        public override async void Write(byte[] data)
        {
            // Data written while not connected is dropped without an error.
            if (!Connected)
                return;
            await sendLock.WaitAsync();     // One send at a time, in the order written
            try
            {
                await webSocket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, cancelSource.Token);
            }
            catch (Exception e)
            {
                OnError(new ErrorEventArgs(e));
            }
            finally
            {
                // Released in finally, so a failed send does not block later ones.
                sendLock.Release();
            }
        }
        /// <summary>
        /// Runs until cancelled or until the remote end closes.
        /// </summary>
        async void WebSocketReceiveAsync(CancellationToken token)
        {
            // Local to this loop, so each new connection starts with an empty buffer.
            List<byte> rxBuffer = new List<byte>();
            ClientWebSocket socket = webSocket;     // This loop's socket: after Close, ConnectAsync makes a new one
            // Aborting the socket on cancel interrupts a ReceiveAsync that is still waiting,
            // instead of leaving it blocked.
            token.Register(() => webSocket?.Abort());
            try
            {
                WebSocketReceiveResult result;
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // Reads at most 64 bytes per call, so a longer message arrives over
                        // several passes, each added to rxBuffer.
                        byte[] buf = new byte[64];
                        ArraySegment<byte> buffer = new ArraySegment<byte>(buf);
                        result = await webSocket.ReceiveAsync(buffer, token);
                        // Turning a Close frame into an IOException sends it down the same
                        // disconnect path: OnConnect(false), then leave the loop.
                        if (result.MessageType == WebSocketMessageType.Close)
                            throw new System.IO.IOException("Connection closed by the remote end.");
                        byte[] data = new byte[result.Count];
                        Array.Copy(buffer.Array, buffer.Offset, data, 0, result.Count);
                        rxBuffer.AddRange(data);
                    }
                    catch (System.IO.IOException)
                    {
                        OnConnect(new ConnectEventArgs(false));
                        break;
                    }
                    // Parsed after every chunk; all messages from one chunk share this time.
                    DateTime messageRxTime = DateTime.UtcNow;
                    foreach (Message message in Frame.ProcessBuffer(rxBuffer))
                        OnMessageReceived(new MessageRxEventArgs(message, messageRxTime));
                }
            }
            catch (Exception ex)
            {
                // Any other exception, such as one from a receive cut short by Close, can reach
                // this point and is reported here.
                OnError(new ErrorEventArgs(ex));
            }
            // Aborts the socket this loop captured, after both the normal exit and the error exit.
            socket?.Abort();
        }
        private readonly string debugCategory = "GDL90WebSocketRx";
        private ClientWebSocket webSocket;
        private CancellationTokenSource cancelSource;
        private SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private Uri uri;
        private bool debugEnable;
    }
}
