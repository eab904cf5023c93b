/*
 * Lets wizard steps ask the cluster dialog to raise its CanCluster change notification again.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard
{
    public interface IClusterReportsDialog
    {
        void RaiseCanClusterPropertyChanged();
    }
}
