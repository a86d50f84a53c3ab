using System;

namespace BatteryCalender.Calender
{
    /// <summary>
    /// Thrown by a calendar's Login when the sign-in is cancelled or refused, so the Controller reports an
    /// interrupted scan instead of a failure.
    /// </summary>
    public class InterruptException : Exception
    {
        public InterruptException(string message) : base(message)
        {
        }
    }
}
