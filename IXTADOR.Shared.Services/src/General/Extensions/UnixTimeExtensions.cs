/*
 * Converts between DateTime and Unix time counted from the UTC Epoch. Numbers above 10^12 are read
 * as milliseconds, and smaller ones as seconds. Negative input clamps to Epoch, and results past
 * the DateTime range clamp to DateTime.MaxValue.
 */
using System;

namespace IXTADOR.Shared.Services.General.Extensions;

public static class UnixTimeExtensions
{
    public static readonly DateTime Epoch = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static DateTime? DateFromString(this string value)
    {
        // Parses with the current culture; text that fails to parse, including null, yields null.
        if (double.TryParse(value, out var dbl))
            return DateFromUnixValue(dbl);

        return null;
    }

    public static DateTime DateFromUnixValue(this double value)
    {
        // 1.0e+12 would be 09/09/2001 12:46:40 if value represents milliseconds since unix epoch
        return value > 1.0e+12 ? DateFromUnixMilliseconds(value) : DateFromUnixSeconds(value);
    }

    public static DateTime DateFromUnixValue(this long value)
    {
        // E.g. 1_700_000_000 is read as seconds and 1_700_000_000_000 as milliseconds.
        return value > 1_000_000_000_000L ? DateFromUnixMilliseconds(value) : DateFromUnixSeconds(value);
    }

    private static DateTime DateFromUnixSeconds(this double value)
    {
        if (value < 0.0)
            return Epoch;

        DateTime time;
        try
        {
            time = Epoch;
            // AddSeconds throws ArgumentOutOfRangeException past the DateTime range, which becomes
            // DateTime.MaxValue.
            time = time.AddSeconds(value);
        }
        catch (ArgumentOutOfRangeException)
        {
            time = DateTime.MaxValue;
        }

        return time;
    }

    private static DateTime DateFromUnixMilliseconds(this double value)
    {
        if (value < 0.0)
            return Epoch;

        DateTime time;
        try
        {
            time = Epoch;
            time = time.AddMilliseconds(value);
        }
        catch (ArgumentOutOfRangeException)
        {
            time = DateTime.MaxValue;
        }

        return time;
    }

    public static double UnixSecondsFromDate(this DateTime date)
    {
        // DateTime subtraction ignores Kind, so a local date is measured as if it were UTC.
        return (date - Epoch).TotalSeconds;
    }

    public static double UnixMillisecondsFromDate(this DateTime date)
    {
        return (date - Epoch).TotalMilliseconds;
    }

    /// <summary>
    /// Ticks are 100-nanosecond units.
    /// </summary>
    public static long TicksSinceEpoch(this DateTime date)
    {
        return date.Ticks - Epoch.Ticks;
    }
}
