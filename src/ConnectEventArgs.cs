/*
 * Carries a change in connection state and when it happened; the one-argument constructor stamps
 * it with the current UTC time.
 */
using System;

namespace Gdl90
{
    public class ConnectEventArgs : EventArgs
    {
        public ConnectEventArgs(DateTime timestamp, bool state)
        {
            Timestamp = timestamp;
            Connected = state;
        }
        public ConnectEventArgs(bool state)
            : this(DateTime.UtcNow, state)
        { }
        public bool Connected { get; }
        public DateTime Timestamp { get; }
    }
}
