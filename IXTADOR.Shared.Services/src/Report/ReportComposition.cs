/*
 * Saved description of one report, holding its ids, sensor, interval, visible and hidden series,
 * and the title parts that GetSaveTitle combines into a display name.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;

namespace IXTADOR.Shared.Services.Report;

public class ReportComposition : IWorkspaceReportBase
{
    /// <summary>
    /// general information about this report
    /// </summary>
    public string ProjectId { get; set; }

    public string BoreholeId { get; set; }
    public string UniqueId { get; set; }
    public string FileTypeId { get; set; }

    public Sensor Sensor { get; set; }

    public double? Interval { get; set; }
    public string SelectedSeries { get; set; }

    /// <summary>
    /// For better performance, time series series are not explicitly serialized.
    /// Instead this collection is being saved, holding the unique sensor names
    /// </summary>
    public HashSet<string> VisibleSeries { get; set; }

    public HashSet<string> HiddenSeries { get; set; }

    public string Title { get; set; }

    public string ReportName { get; set; }
    public string ReportDescription { get; set; }
    public string AliasName { get; set; }
    public int? SensorType { get; set; }

    public string SensorTitle { get; set; }

    public string IntervalTitle { get; set; }

    /// <summary>
    /// Prefixes the sensor title when the report name lacks it, then appends the interval title in
    /// brackets when the name lacks that too. For example, name "Depth log", sensor "Gamma" and
    /// interval "1 m" give "Gamma Depth log [1 m]". A null model returns null. ReportName and
    /// SensorTitle must not be null, because Contains is called on and with them.
    /// </summary>
    public static string GetSaveTitle(ReportComposition model)
    {
        if (model == null)
            return null;

        var reportTitle = model.ReportName;

        if (!reportTitle.Contains(model.SensorTitle))
            reportTitle = $"{model.SensorTitle} {reportTitle}";

        var suffix = model.IntervalTitle;

        // The check looks for the bare interval title anywhere in the name, not the bracketed
        // form.
        if (suffix != null && !reportTitle.Contains(suffix))
        {
            suffix = suffix == null ? "" : $" [{suffix}]";
            reportTitle = $"{reportTitle}{suffix}";
        }

        return reportTitle;
    }
}
