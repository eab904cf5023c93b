/*
 * Holds a spectrum as paired reflectance and wavelength sequences and finds index positions around
 * a target wavelength. The scan takes the first greater entry, so results bracket the target only
 * when wavelengths ascend.
 */
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.SpectralOperations
{
    public class HyperspectralData
    {
        public HyperspectralData(double[] reflectance, double[] wavelengths)
        {
            Reflectance = reflectance;
            Wavelengths = wavelengths;
        }

        public HyperspectralData(IEnumerable<double> reflectance, IEnumerable<double> wavelengths)
        {
            Reflectance = reflectance;
            Wavelengths = wavelengths;
        }

        public IEnumerable<double> Reflectance { get; private set; }
        public IEnumerable<double> Wavelengths { get; private set; }

        /// <summary>
        /// Steps back one from that entry, floored at 0: for 400, 500, 600 and a target of 450 it
        /// gives 0.
        /// </summary>
        public int IndexBeforeWaveLength(double wavelengthToFind)
        {
            var index = ClosestWavelength(wavelengthToFind);
            if (index > 0)
            {
                index--;
            }
            return index;
        }

        /// <summary>
        /// One past that entry, so 450 gives 2, and a target above every value gives the count,
        /// which is past the end.
        /// </summary>
        public int IndexAfterWaveLength(double wavelengthToFind)
        {
            return ClosestWavelength(wavelengthToFind) + 1;
        }

        /// <summary>
        /// Returns the first index whose wavelength exceeds the target (an equal value does not).
        /// If none does, it returns the last index, or -1 when empty.
        /// </summary>
        private int ClosestWavelength(double wavelengthToFind)
        {
            var index = 0;
            foreach (var v in Wavelengths)
            {
                if (v > wavelengthToFind) return index;
                index++;
            }
            return index - 1;
        }
    }
}
