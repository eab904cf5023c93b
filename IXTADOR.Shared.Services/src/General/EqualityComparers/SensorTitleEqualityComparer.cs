using System;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.General.EqualityComparers
{
    /// <summary>
    /// Titles match ignoring letter case, so the hash must also ignore case or equal titles would
    /// land in different buckets of a dictionary or set.
    /// </summary>
    public class SensorTitleEqualityComparer : IEqualityComparer<ISensorTitle>
    {
        private static SensorTitleEqualityComparer _instance;
        public bool Equals(ISensorTitle x, ISensorTitle y)
        {
            if (x == null && y == null) // because if y is null too, if y is null and x isn't, or vice versa, we can't return true, only equal null and null
            {
                return true;
            }

            if (x == null || y == null) // if one is null and the other isn't return false, other have to be eval other's members, and they'll always throw error since other is null
            {
                return false;
            }

            return String.Equals(x.SensorTitle, y.SensorTitle, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(ISensorTitle obj)
        {
            // A null item or null title hashes to 0; lowercasing first keeps "ABC" and "abc" on
            // the same hash, agreeing with the case-insensitive Equals.
            return obj?.SensorTitle?.ToLowerInvariant().GetHashCode() ?? 0;
        }

        public static SensorTitleEqualityComparer Instance
        {
            get
            {
                // The instance is created lazily without a lock, so two threads may each build
                // one; the comparer holds no state, so either copy compares the same.
                if (_instance == null)
                {
                    _instance = new SensorTitleEqualityComparer();
                }

                return _instance;
            }
        }
    }
}
