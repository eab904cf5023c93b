using System.Collections.Generic;

namespace IXTADOR.Shared.Services.Workspace.DataTransferObjects
{
    /// <summary>
    /// Common shape of a sensor report view within a saved workspace.
    /// </summary>
    public interface IWorkspaceReportBase
    {
        string UniqueId { get; set; }
        string FileTypeId { get; set; }
        Sensor Sensor { get; set; }
        /// <summary>
        /// Nullable, so a report may have no interval set.
        /// </summary>
        double? Interval { get; set; }
        string SelectedSeries { get; set; }

        /// <summary>
        /// Identifies the series that are currently visible in a sensor's plot
        /// </summary>
        HashSet<string> VisibleSeries { get; set; }

        /// <summary>
        /// Identifies the series that are currently hidden (not visible) in a sensor's plot
        /// </summary>
        HashSet<string> HiddenSeries { get; set; }

        /// <summary>
        /// Visible and hidden series are separate sets, so a series name should sit in at most one
        /// of them.
        /// </summary>
        string Title { get; set; }
    }
}
