/*
 * Measures the time from construction to the first StopTimer call. When that span is longer than
 * the expected one, it hands the message to UiMessage.Display with an empty client id.
 */
using System;
using System.Diagnostics;

namespace BigDataClientLib
{
    /// <summary>
    /// Displays its message once when StopTimer comes later than the expected span.
    /// </summary>
    public class TimerLogging
    {
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private readonly TimeSpan expected;
        private readonly string message;
        private readonly UiMessage.eType messageType;

        public TimerLogging(TimeSpan expected, string message, UiMessage.eType messageType)
        {
            this.expected = expected;
            this.message = message;
            this.messageType = messageType;
        }

        public void StopTimer()
        {
            if (!stopwatch.IsRunning)
                return;
            stopwatch.Stop();
            // A span exactly equal to expected is not reported.
            if (stopwatch.Elapsed > expected)
                UiMessage.Display("", message, messageType);
        }
    }
}
