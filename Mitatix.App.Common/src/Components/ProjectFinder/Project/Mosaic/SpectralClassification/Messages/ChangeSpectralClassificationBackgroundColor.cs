/*
 * Internal message that carries only a BlackBackground flag for the spectral classification view,
 * with no project or borehole ID.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    internal class ChangeSpectralClassificationBackgroundColor :Message
    {
        public const string Type = "ChangeSpectralClassificationBackgroundColor";
        public ChangeSpectralClassificationBackgroundColor( bool blackBackground):base(Type)
        {
            BlackBackground = blackBackground;
        }

        public bool BlackBackground { get; }
    }
}
