/*
 * Supplies the current time, so the source of timestamps can be swapped.
 */
using System;

namespace IXTADOR.Metrics
{
    public interface IClock
    {
        DateTime CurrentTime { get; }
    }
}
