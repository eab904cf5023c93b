/*
 * The two tabs of the project mineral page: colour and spectral classification.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification
{
    public enum ProjectMineralPageTab
    {
        Colour,
        SpectralClassification
    }
}
