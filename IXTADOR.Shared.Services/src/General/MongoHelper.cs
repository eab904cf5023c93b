/*
 * Builds 24-character lowercase hex identifiers from a 4-byte seconds-since-epoch timestamp, a
 * 5-byte random value and a 3-byte counter. The static constructor fixes the random value and
 * seeds the counter once per type load. Each GenerateNewId call then takes the next counter value,
 * and Create packs the three parts into three ints that ToString writes out as hex digits.
 */
using System;
using System.Threading;

namespace IXTADOR.Shared.Services.General
{
    public class MongoHelper
    {
        // private static fields
        private static readonly DateTime __unixEpoch;
        private static readonly long __random;
        private static int __staticIncrement;
        static MongoHelper()
        {
            __random = CalculateRandomValue();
            __staticIncrement = new Random().Next();
            __unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }

        // public static properties
        public static DateTime UnixEpoch => __unixEpoch;

        // public static methods
        public static string GenerateNewId() => GenerateNewId(GetTimestampFromDateTime(DateTime.UtcNow));

        public static string GenerateNewId(DateTime timestamp) => GenerateNewId(GetTimestampFromDateTime(timestamp));

        //Generated ObjectId by MongoDb deviates from the ISO, should be 12-byte hexadecimal int string
        public static string GenerateNewId(int timestamp)
        {
            // Interlocked gives concurrent callers distinct values; the mask keeps the low 24
            // bits, so 0x01000005 becomes 0x000005 and the counter wraps after 16777216 ids.
            int increment = Interlocked.Increment(ref __staticIncrement) & 0x00ffffff; // only use low order 3 bytes
            return Create(timestamp, __random, increment);
        }

        // private static methods
        internal static long CalculateRandomValue()
        {
            var rng = new Random();
            var n1 = rng.Next();
            var n2 = rng.Next();
            // Joins two non-negative draws into 64 bits and keeps the low 40, so the result always
            // passes Create's range check.
            return (((long)(uint)n1) << 32 | (uint)n2) & 0xffffffffff;
        }

        private static string Create(int timestamp, long random, int increment)
        {
            if (random < 0 || random > 0xffffffffff)
            {
                throw new ArgumentOutOfRangeException(nameof(random), "The random value must be between 0 and 1099511627775 (it must fit in 5 bytes).");
            }
            if (increment < 0 || increment > 0xffffff)
            {
                throw new ArgumentOutOfRangeException(nameof(increment), "The increment value must be between 0 and 16777215 (it must fit in 3 bytes).");
            }

            int a = timestamp;
            // b takes the top 4 random bytes; the int cast keeps only the lowest random byte in
            // c's top byte, leaving its low 3 bytes for the increment, e.g. random 0x0102030405
            // gives b 0x01020304 and c 0x05000000 | increment.
            int b = (int)(random >> 8);
            int c = (int)(random << 24) | increment;
            return ToString(a, b, c);
        }
        private static int GetTimestampFromDateTime(DateTime timestamp)
        {
            // Floor rounds toward earlier seconds; values before the epoch or beyond 32 bits
            // throw, and the uint cast keeps all 32 bits even above int.MaxValue.
            long secondsSinceEpoch = (long)Math.Floor((ToUniversalTime(timestamp) - UnixEpoch).TotalSeconds);
            if (secondsSinceEpoch < 0 || secondsSinceEpoch > 0xffffffff)
            {
                throw new ArgumentOutOfRangeException(nameof(timestamp));
            }
            return (int)(uint)secondsSinceEpoch;
        }
        public static char ToHexChar(int value)
        {
            // 0-9 map to '0'-'9' and 10-15 to 'a'-'f', e.g. 11 gives 'b'.
            return (char)(value + (value < 10 ? '0' : 'a' - 10));
        }

        private static string ToString(int a, int b, int c)
        {
            // Writes each int's eight nibbles from most to least significant.
            return new string(new[]
            {
                 ToHexChar((a >> 28) & 0x0f),
                ToHexChar((a >> 24) & 0x0f),
                ToHexChar((a >> 20) & 0x0f),
                ToHexChar((a >> 16) & 0x0f),
                ToHexChar((a >> 12) & 0x0f),
                ToHexChar((a >> 8) & 0x0f),
                ToHexChar((a >> 4) & 0x0f),
                ToHexChar((a >> 0) & 0x0f),
                ToHexChar((b >> 28) & 0x0f),
                ToHexChar((b >> 24) & 0x0f),
                ToHexChar((b >> 20) & 0x0f),
                ToHexChar((b >> 16) & 0x0f),
                ToHexChar((b >> 12) & 0x0f),
                ToHexChar((b >> 8) & 0x0f),
                ToHexChar((b >> 4) & 0x0f),
                ToHexChar((b >> 0) & 0x0f),
                ToHexChar((c >> 28) & 0x0f),
                ToHexChar((c >> 24) & 0x0f),
                ToHexChar((c >> 20) & 0x0f),
                ToHexChar((c >> 16) & 0x0f),
                ToHexChar((c >> 12) & 0x0f),
                ToHexChar((c >> 8) & 0x0f),
                ToHexChar((c >> 4) & 0x0f),
                ToHexChar((c >> 0) & 0x0f)
            });
        }

        public static DateTime ToUniversalTime(DateTime dateTime)
        {
            // The extremes are only relabelled as UTC, keeping their exact value; MinValue then
            // yields negative seconds and is rejected above.
            if (dateTime == DateTime.MinValue) { return DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc); }
            if (dateTime == DateTime.MaxValue) { return DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc); }
            return dateTime.ToUniversalTime();
        }
    }
}
