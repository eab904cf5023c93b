using System;
using System.Collections;
using System.Linq;

namespace IXTADOR.Shared.Services.General
{
    /// <summary>
    /// Provides helper methods for calculating hash codes.
    /// </summary>
    public static class HashCode
    {
        /// <summary>
        /// Calculates the combined hash code for multiple fields and properties.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns>The hash code.</returns>
        public static int Combine(params object[] values)
        {
            if (values is null)
                throw new ArgumentNullException(nameof(values));

            unchecked
            {
                // Seed 17 and multiplier 23 fold each value in order, so the same values in a
                // different order give a different hash.
                int hash = 17;
                foreach (var value in values)
                {
                    // A collection other than a string is hashed by its elements, recursively, so
                    // two lists with equal contents hash alike. Strings are enumerable, but they
                    // are hashed as a whole.
                    if (value is not null && value is IEnumerable && value.GetType() != typeof(string))
                        hash = (hash * 23) + Combine(((IEnumerable)value).Cast<object>().ToArray());
                    else
                        hash = (hash * 23) + (value is not null ? value.GetHashCode() : 0);
                }

                return hash;
            }
        }
    }
}
