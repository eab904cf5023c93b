/*
 * A clock that reads the machine's current time converted to UTC.
 */
using System;

namespace IXTADOR.Metrics
{
    public class SystemClock : IClock
    {
        public DateTime CurrentTime { get { return DateTime.Now.ToUniversalTime(); } }
    }
}
