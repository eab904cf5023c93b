/*
 * Holds the state of one depth report: its depth series, display flags, legend, and links to a
 * second report, lithology logs and a workspace. The links are kept as delegates passed to the Set
 * methods and invoked on each read of LinkedReport, LinkedLithology or Workspace. Every read
 * therefore reflects what the delegate returns at that moment, and null before a delegate is set.
 * The series views are deferred queries over one shared list that drop series whose ItemsGapsAsNaN
 * has no valid data. DepthReportLegend raises PropertyChanged whenever one of its four lists is
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.Report.DisplayModels;
using IXTADOR.Shared.Services.Report.Extensions;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;

namespace IXTADOR.Shared.Services.Report
{
    public class DefaultDepthReport
	{
        /// <summary>
        /// Resolvers for linked data are invoked on each read rather than cached.
        /// </summary>
        private Func<DefaultDepthReport> _getLinkedReport;
        private Func<IEnumerable<LithologyLog>> _getLinkedLithology;
        private Func<WorkspaceDTO> _getWorkspace;

        public DepthReportLegend Legend { get; } = new DepthReportLegend();

        public int BubbleSize { get; set; } = 100;

        /// <summary>
        /// This single list backs every series view. The OrderedSeries and Series setters replace
        /// it with a new list built from the assigned sequence, including series that the getters
        /// would filter out.
        /// </summary>
        private List<DepthSeries> _series = new List<DepthSeries>();

		public void AddSeries(DepthSeries series)
		{
			_series.Add(series);
		}

		public IEnumerable<DepthSeries> OrderedSeries
		{
			// Sorts by Title, falling back to Name and then ShortCode when the earlier ones are
			// null. The query is re-evaluated on each enumeration against the current list.
			get { return _series.Where(x => x.ItemsGapsAsNaN.HasValidData()).OrderBy(x => x.Title ?? x.Name ?? x.ShortCode).AsEnumerable(); }
			set { _series = value.ToList(); }
		}

		public IEnumerable<DepthSeries> OrderedVisibleSeries
		{
			get
			{
				return _series.Where(x => x.Visible && x.ItemsGapsAsNaN.HasValidData()).OrderBy(x => x.Title ?? x.Name ?? x.ShortCode).AsEnumerable();
			}
		}
				
		public IEnumerable<DepthSeries> Series
		{
			get { return _series.Where(x => x.ItemsGapsAsNaN.HasValidData()).AsEnumerable(); }
			set { _series = value.ToList(); }
		}

		/// <summary>
		/// Unlike OrderedVisibleSeries, this keeps insertion order, and GetOrdinalSeries ranks
		/// series in this order.
		/// </summary>
		public IEnumerable<DepthSeries> VisibleSeries => _series.Where(x => x.Visible && x.ItemsGapsAsNaN.HasValidData()).AsEnumerable();
        
        public DefaultDepthReport LinkedReport => _getLinkedReport?.Invoke();

        public WorkspaceDTO Workspace => _getWorkspace?.Invoke();

        public IEnumerable<DepthSeries> SeriesIncludingNoValues => _series; 

        /// <summary>
        /// Counts every series, including those without valid data that the filtered views omit.
        /// </summary>
        public int CountOfSeries => _series.Count;

        public void SetLinkedReport(Func<DefaultDepthReport> getLinkedReport)
        {
            _getLinkedReport = getLinkedReport;
        }

	    public void SetLinkedLithology(Func<IEnumerable<LithologyLog>> getLinkedLithology)
	    {
	        _getLinkedLithology = getLinkedLithology;
	    }

        /// <summary>
        /// Sets the depth interval every series is loaded at: the user's choice wins, then the
        /// interval shown before, then the report's own interval.
        /// </summary>
        public void SetDepthsToLoad(int? reportInterval, int? previousDepth, int? userSelectedDepth)
        {
            // Example: a report interval of 5 with no previous or user value gives 5 for every
            // series, and a user choice of 2 gives 2. If all three are null, every series gets
            // null. Series added afterwards are not touched.
            var depthInterval = userSelectedDepth ?? previousDepth ?? reportInterval;
            foreach (var series in _series)
            {
                series.DepthInterval = depthInterval;
            }
        }

        public void SetWorkspace(Func<WorkspaceDTO> getWorkspace)
        {
            _getWorkspace = getWorkspace;
        }

        public IEnumerable<LithologyLog> LinkedLithology => _getLinkedLithology?.Invoke();

        public OverrideGraphColoursSettings OverrideGraphColoursSettings { get; set; }

        public bool OverrideGraphColours { get; set; }

        public bool Normalize { get; set; }

        public bool ShowStatistics { get; set; }

        public bool ShowVerticalLines { get; set; }

        public bool ShowRangeHeatmap { get; set; }

        public bool FillReport { get; set; }

        public bool Heatmap { get; set; }

        public string InstanceId { get; set; }

        public ReportType ReportType { get; set; }
               
        public IMineralColorResolver MineralColorResolver { get; set; }

        public string SensorTitle { get; set; }

        public string ReportName { get; set; }
    }

    public class OverrideGraphColoursSettings
    {
        public string SelectedColorPalette { get; set; }
    }

    /// <summary>
    /// Notifies listeners with the property's name on every assignment, even when the same list is
    /// assigned again.
    /// </summary>
    public class DepthReportLegend : INotifyPropertyChanged
    {
        private IList<MineralLegendItemDisplayModel> _legend;
        private IList<MineralLegendItemDisplayModel> _linkedLegend;
        private IList<MineralLegendItemDisplayModel> _statisticsLegend;
        private IList<MineralLegendItemDisplayModel> _heatmapLegend;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass the name explicitly; CallerMemberName only supplies it when the argument is
        /// omitted.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public IList<MineralLegendItemDisplayModel> Legend
        {
            get { return _legend; }
            set
            {
                _legend = value;
                NotifyPropertyChanged("Legend");
            }
        }

        public IList<MineralLegendItemDisplayModel> LinkedLegend
        {
            get { return _linkedLegend; }
            set
            {
                _linkedLegend = value;
                NotifyPropertyChanged("LinkedLegend");
            }
        }

        public IList<MineralLegendItemDisplayModel> StatisticsLegend
        {
            get { return _statisticsLegend; }
            set
            {
                _statisticsLegend = value;
                NotifyPropertyChanged("StatisticsLegend");
            }
        }

        public IList<MineralLegendItemDisplayModel> HeatmapLegend
        {
            get { return _heatmapLegend; }
            set
            {
                _heatmapLegend = value;
                NotifyPropertyChanged("HeatmapLegend");
            }
        }
    }
}
