/*
 * Receives GDL90 data from a serial port. The constructor opens the port and starts a background
 * receive loop. That loop appends each read to a byte buffer and raises a message event for every
 * message that Frame.ProcessBuffer yields from it. Close only cancels the loop's token: the
 * token's callback closes the port, which ends the pending read, and the loop closes and disposes
 * the port when it exits. Errors from opening the port are thrown from the constructor, while
 * errors inside the loop are reported through OnError.
 */
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;

namespace Gdl90
{
    public class SerialReceiver : Receiver
    {
        SerialPort serialPort;
        CancellationTokenSource cancelSource;
        readonly object portLock = new object();     // The cancel callback and the receive loop both close the port
        bool debugEnable;
        public override bool Active
        {
            get
            {
                return serialPort?.IsOpen ?? false;
            }
        }
        private readonly string debugCategory = "GDL90SerialRx";

        public SerialReceiver(string name, int baud, bool debug = false)
        {
            cancelSource = new CancellationTokenSource();
            debugEnable = debug;
            try
            {
                serialPort = new SerialPort(name, baud);
                serialPort.Open();
            }
            catch (Exception e)
            {
                throw e;
            }
            // The loop starts only after Open has succeeded, so its first ReadAsync runs against
            // an open port.
            Task.Run(() => { SerialReceiveAsync(cancelSource.Token); }); // Task rather than await to avoid hanging this constructor.
        }

        public override void Close()
        {
            cancelSource?.Cancel();
        }

        public override void Write(byte[] data)
        {
            if (serialPort?.IsOpen ?? false)
                serialPort?.BaseStream.Write(data, 0, data.Length);
        }

        async void SerialReceiveAsync(CancellationToken token)
        {
            List<byte> rxBuffer = new List<byte>();
            var serialBuffer = new byte[64];
            try
            {
                token.Register(() => { lock (portLock) serialPort?.Close(); });      // Closes serialport on cancel, interrupting read callback

                while (!token.IsCancellationRequested)
                {
                    int c = await serialPort.BaseStream.ReadAsync(serialBuffer, 0, 64, token);
                    // All messages framed from one read share one UTC timestamp, taken after the
                    // read completes.
                    var now = DateTime.UtcNow;
                    // c is the number of bytes actually read, from 0 to 64, and only that many are
                    // copied into the receive buffer.
                    rxBuffer.AddRange(serialBuffer.SubArray(0, c));       // Receive buffer is bigger than c.
                    foreach (var message in Frame.ProcessBuffer(rxBuffer))
                        OnMessageReceived(new MessageRxEventArgs(message, now));
                }
            }
            catch (Exception e)
            {
                OnError(new ErrorEventArgs(e));
            }
            // Close and dispose both run under portLock, so they cannot interleave with the close
            // done by the cancel callback.
            lock (portLock)
            {
                serialPort?.Close();
                serialPort?.Dispose();
            }
        }
    }
}
