/*
 * Takes the Max or Min of a nullable sequence by skipping nulls; empty or all-null input throws
 * from LINQ's Max or Min.
 */
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.General.Extensions
{
    public static class StructExtensions
    {
        public static T Max<T>(this IEnumerable<T?> list) where T : struct
        {
            return list.Where(x => x.HasValue).Select(x => x.Value).Max();
        }

        public static T Min<T>(this IEnumerable<T?> list) where T : struct
        {
            return list.Where(x => x.HasValue).Select(x => x.Value).Min();
        }

    }
}
