/*
 * Wraps an exception together with the time it was reported, and uses the current UTC time when no
 * time is given.
 */
using System;

namespace Gdl90
{
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception e, DateTime timestamp)
        {
            Exception = e;
            Timestamp = timestamp;
        }
        public ErrorEventArgs(Exception e)
            : this(e, DateTime.UtcNow)
        { }
        public Exception Exception { get; }
        public DateTime Timestamp { get; }
    }
}
