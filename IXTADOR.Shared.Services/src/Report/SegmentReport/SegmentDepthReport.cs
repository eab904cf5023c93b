using IXTADOR.Shared.Services.Report.Extensions;
using IXTADOR.Shared.Services.Report.Settings;
namespace IXTADOR.Shared.Services.Report.SegmentReport {
	/// <summary>
	/// The container class for the information to draw the segment depth report for the given borehole.
	/// </summary>
	public class SegmentDepthReport {

	    /// <summary>
        /// Gets or sets the override graph color settings.
        /// </summary>
        /// <value>The override graph colors.</value>
        public OverrideGraphColoursSettings OverrideGraphColoursSettings { get; set; }

		/// <summary>
		/// Gets or sets the override graph colours.
		/// </summary>
		/// <value>The override graph colours.</value>
		public bool OverrideGraphColours { get; set; }

		/// <summary>
		/// Gets or sets the normalize.
		/// </summary>
		/// <value>The normalize.</value>
		public bool Normalize { get; set; }

		/// <summary>
		/// Gets or sets the show statistics.
		/// </summary>
		/// <value>The show statistics.</value>
		public bool ShowStatistics { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [show vertical lines].
		/// </summary>
		/// <value><c>true</c> if [show vertical lines]; otherwise, <c>false</c>.</value>
		public bool ShowVerticalLines { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [show range heatmap].
		/// </summary>
		/// <value><c>true</c> if [show range heatmap]; otherwise, <c>false</c>.</value>
		public bool ShowRangeHeatmap { get; set; }

		/// <summary>
		/// Gets or sets the fill report.
		/// </summary>
		/// <value>The fill report.</value>
		public bool FillReport { get; set; }

		/// <summary>
		/// Gets or sets the heatmap.
		/// </summary>
		/// <value>The heatmap.</value>
		public bool Heatmap { get; set; }

		/// <summary>
		/// Gets or sets the instance id.
		/// </summary>
		/// <value>The instance id.</value>
		public string InstanceId { get; set; }
	}
}
