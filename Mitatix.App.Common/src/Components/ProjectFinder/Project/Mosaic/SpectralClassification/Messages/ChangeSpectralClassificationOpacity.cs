/*
 * Message that carries a new spectral classification opacity, stored as given with no range check.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class ChangeSpectralClassificationOpacity : Message
    {
        /// <summary>
        /// The key is ChangeSpectralMaskOpacity, not the class name, so any code matching on the
        /// string must use this value.
        /// </summary>
        public const string Type = "ChangeSpectralMaskOpacity";
        public ChangeSpectralClassificationOpacity(double opacity) : base(Type)
        {
            Opacity = opacity;
        }

        public double Opacity { get; }
    }
}
