/*
 * Treats two doubles as equal when their difference is below double.Epsilon, the smallest positive
 * double, and hashes each by its own GetHashCode.
 */
using System;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.General.EqualityComparers
{
    public class DoubleEqualityComparer : IEqualityComparer<double>
    {
        public bool Equals(double x, double y)
        {
            return Math.Abs(x - y) < double.Epsilon;
        }

        public int GetHashCode(double obj)
        {
            return obj.GetHashCode();
        }
    }
}
