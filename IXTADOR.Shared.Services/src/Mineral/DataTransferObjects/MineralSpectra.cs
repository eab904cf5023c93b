/*
 * A titled spectrum of reflectance against wavelengths, both stored by the HyperspectralData base;
 * the title can be set only by the constructors.
 */
using IXTADOR.Shared.Services.SpectralOperations;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.Mineral.DataTransferObjects
{
    public class MineralSpectra : HyperspectralData
    {
        public MineralSpectra(string title, double[] reflectance, double[] wavelengths) : base(reflectance, wavelengths)
        {
            Title = title;
        }

        public MineralSpectra(string title, IEnumerable<double> reflectance, IEnumerable<double> wavelengths) : base(reflectance, wavelengths)
        {
            Title = title;
        }

        public string Title { get; private set; }
    }
}
