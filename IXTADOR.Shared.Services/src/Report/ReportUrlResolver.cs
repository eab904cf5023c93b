/*
 * Builds relative service paths for report endpoints by inserting ids into fixed templates, with
 * the ids placed exactly as given and not escaped. Interval paths sit under filemanagement, while
 * the availability path sits under boreholemetadata.
 */
namespace IXTADOR.Shared.Services.Report;

public class ReportUrlResolver
{
    #region ReportInterval

    /// <summary>
    /// Ends in all-intervals, which keeps it distinct from the grouped-available-intervals path
    /// used for the project-wide read.
    /// </summary>
    public static string GetReportIntervalUrl(string projectId, string boreholeId)
    {
        return $"filemanagement/v1/reportInterval/projectId/{projectId}/boreholeId/{boreholeId}/all-intervals";
    }

    public static string GetGroupedReportIntervalUrl(string projectId)
    {
        return $"filemanagement/v1/reportInterval/projectId/{projectId}/grouped-available-intervals";
    }

    public static string PostReportIntervalUrl(string projectId)
    {
        return $"filemanagement/v1/reportInterval/projectId/{projectId}";
    }

    public static string PostReportIntervalUrl(string projectId, string boreholeId)
    {
        return $"filemanagement/v1/reportInterval/projectId/{projectId}/boreholeId/{boreholeId}";
    }

    /// <summary>
    /// Returns the same string as the matching PostReportIntervalUrl overload, so the caller
    /// chooses the operation, not the path.
    /// </summary>
    public static string DeleteReportIntervalUrl(string projectId, string boreholeId)
    {
        return $"filemanagement/v1/reportInterval/projectId/{projectId}/boreholeId/{boreholeId}";
    }

    public static string DeleteReportIntervalUrl(string projectId)
    {
        return $"filemanagement/v1/reportInterval/projectId/{projectId}";
    }

    public static string GetReportAvailabilityUrl(string projectId)
    {
        return $"boreholemetadata/v1/availability/report/projectId/{projectId}";
    }

    #endregion
}
