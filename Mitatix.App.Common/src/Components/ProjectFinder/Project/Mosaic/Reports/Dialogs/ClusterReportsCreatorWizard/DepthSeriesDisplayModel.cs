/*
 * One selectable series row under a cluster source. Setting IsSelected tells the dialog that
 * whether clustering is possible may have changed, and tells the owning source to refresh its
 * selected-series count.
 */
using IXTADOR.Shared.Services.Report;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard
{
    public class DepthSeriesDisplayModel
    {

        private IClusterReportsDialog Dialog;
        private ClusterSourceDisplayModel Source;
        
        public DepthSeriesDisplayModel(IClusterReportsDialog dialog, ClusterSourceDisplayModel source,
            DepthSeries series)
        {
            Dialog = dialog;
            Series = series;
            Source = source;
        }

        /// <summary>
        /// Excluded from JSON serialization; Name reads its title.
        /// </summary>
        [JsonIgnore]
        public DepthSeries Series { get; set; }

        public string Name => Series.Title;
        
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // There is no equality check, so every assignment, even of the same value, raises
                // both notifications.
                _isSelected = value;
                Dialog.RaiseCanClusterPropertyChanged();
                Source.RaisePropertyChanged(() => Source.SelectedSeriesCount);
            }
        }
    }
}
