// Stand-in for the game's server: its clock, which a test may move forward.
using System;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// The server's idea of "now": the machine's local time plus an offset that only grows.
    /// </summary>
    public sealed class ServerClock
    {
        private long _offsetTicks;

        public DateTime Now
        {
            get { return DateTime.Now + Offset; }
        }

        public TimeSpan Offset
        {
            get { return TimeSpan.FromTicks(Interlocked.Read(ref _offsetTicks)); }
        }

        /// <summary>
        /// Moves the server's time forward (tokens expire, tournaments end, a new day's message appears).
        /// </summary>
        public void Advance(TimeSpan amount)
        {
            if (amount < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(amount), "The server clock only moves forward.");
            }
            Interlocked.Add(ref _offsetTicks, amount.Ticks);
        }
    }
}
