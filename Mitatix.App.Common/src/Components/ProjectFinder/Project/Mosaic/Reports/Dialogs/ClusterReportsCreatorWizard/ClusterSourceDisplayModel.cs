/*
 * Represents one depth report as a source for a cluster report. It builds one selectable series
 * model for each series in the report, in the report's order, and exposes the report title, an
 * expanded flag and the number of selected series. The series models call back into this object to
 * refresh that count whenever their selection changes.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard
{
    public class ClusterSourceDisplayModel : MvxViewModel
    {

        private IClusterReportsDialog Dialog;
        public ObservableCollection<DepthSeriesDisplayModel> SelectableSeries { get; } = new ObservableCollection<DepthSeriesDisplayModel>();

        private DepthReportDisplayModel _SelectedLinkableDepthReport;
        
        public ClusterSourceDisplayModel(IClusterReportsDialog dialog, DepthReportDisplayModel depthReport)
        {
            Dialog = dialog;
            DepthReport = depthReport;
            // Aggregate is used only to append: the seed is SelectableSeries itself, and each
            // series model is given this source so it can raise SelectedSeriesCount.
            depthReport.DepthReport.Series.Aggregate(SelectableSeries, (list, series) =>
            {
                list.Add(new DepthSeriesDisplayModel(dialog, this, series));
                return list;
            });
        }

        public string Name => DepthReport.Title;

        /// <summary>
        /// Counted afresh on each read; it updates in bindings only when a series raises the change
        /// notification.
        /// </summary>
        public int SelectedSeriesCount => this.SelectableSeries.Count(x => x.IsSelected);
        
        private bool _isExpanded;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);
            }
        }

        /// <summary>
        /// Excluded from JSON serialization; only the display values are written.
        /// </summary>
        [JsonIgnore]
        public DepthReportDisplayModel DepthReport { get; }

    }
}
