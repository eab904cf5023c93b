/*
 * Holds small date helpers: time elapsed since a start, age checks against a span for nullable
 * dates, and a fixed thirty-minute freshness test.
 */
using System;

namespace IXTADOR.Shared.Services.General.Extensions;

// ReSharper disable InconsistentNaming
public static class DateTimeExtensions
{
    public static double GetElapsedMilliseconds(this DateTime start)
    {
        // This subtracts from UtcNow, so the result is the real elapsed time only when start is a
        // UTC value.
        var ts = DateTime.UtcNow - start;
        // The fractional part is dropped, so 12.7 ms becomes 12.
        return Math.Floor(ts.TotalMilliseconds);
    }
    
    public static bool IsOlderThan(this DateTime? date, TimeSpan elapsedTime, DateTime? now = default)
    {
        if (!date.HasValue)
        {
            // A missing date counts as older than any span.
            return true;
        }
        
        // When no now is given, local time is used, so date should also be local.
        now ??= DateTime.Now;
        return now - date > elapsedTime;
    }
    
    public static bool IsYoungerThan(this DateTime? date, TimeSpan elapsedTime, DateTime? now = default)
    {
        if (!date.HasValue)
        {
            // A missing date is never younger than any span.
            return false;
        }
        
        now ??= DateTime.Now;
        return now - date < elapsedTime;
    }

    /// <summary>
    /// Fresh means a value within the last 30 minutes of local time. Null is never fresh.
    /// </summary>
    public static bool IsFresh(this DateTime? lastUpdate) => lastUpdate.HasValue && lastUpdate.Value > DateTime.Now.AddMinutes(-30);
}
