/*
 * Tests whether the reflectance at the band nearest a wavelength lies strictly within a distance
 * of a target value.
 */
using System;
using System.Linq;
using IXTADOR.Shared.Services.SpectralOperations;

namespace IXTADOR.Shared.Services.General.Extensions
{
    public static class HyperspectralDataExtensions
    {
        public static bool IsCloseTo(this HyperspectralData hyperspectralData, double wavelenght, double reflectance,
            double distance)
        {
            var closestIndex = hyperspectralData.Wavelengths.GetClosestIndex(wavelenght);
            // Reflectance is read at the position found in Wavelengths, so the two sequences must
            // line up.
            var closestReflectance = hyperspectralData.Reflectance.ElementAt(closestIndex);
            return Math.Abs(reflectance - closestReflectance) < distance;
        }
    }
}
