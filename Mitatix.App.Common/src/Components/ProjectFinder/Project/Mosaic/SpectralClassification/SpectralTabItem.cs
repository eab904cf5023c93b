/*
 * Identifies the tabs of the spectral classification panel, from preview through to products.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification
{
    public enum SpectralTabItem
    {
        PreviewTabItem,
        EditTabItem,
        QaQcTabItem,
        MineralGroupMixingTabItem,
        AddMineralGroupTabItem,
        ProductsTabItem
    }
}
