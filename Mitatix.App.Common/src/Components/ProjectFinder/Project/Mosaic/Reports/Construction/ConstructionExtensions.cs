/*
 * Rebuilds a report's title from its name, sensor title and interval title so that loaded reports
 * can be matched against composition titles. The BoreholeReportModel overload is the one
 * LoadDepthReportsAction compares with ReportComposition titles.
 */
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction
{
    internal static class ConstructionExtensions
    {
        /// <summary>
        /// Prefixes the sensor title unless the name already contains it, and appends the interval
        /// in brackets unless it is null or already present. Example: name Density, sensor Probe
        /// and interval 10-20 give Probe Density [10-20]. A null name gives Probe  [10-20], with
        /// two spaces.
        /// </summary>
        public static string GetLoadTitle(this BoreholeReportModel model)
        {
            var result = model.ReportName;

            if (string.IsNullOrWhiteSpace(result))
            {
                // A blank name is kept, as ReportComposition.GetSaveTitle keeps it, so the title
                // still matches the saved one; only a null name becomes empty.
                result = model.ReportName ?? string.Empty;
            }


            var sensorTitle = model.SensorTitle;
            if (!result.Contains(sensorTitle))
            {
                result = sensorTitle + " " + result;
            }

            var intervalTitle = model.IntervalTitle;
            if (intervalTitle != null && !result.Contains(intervalTitle))
            {
                intervalTitle = intervalTitle == null ? "" : " [" + intervalTitle + "]";

                result += intervalTitle;
            }

            return result;
        }

        public static string GetLoadTitle(this DepthReportDisplayModel model)
        {
            var result = model.ReportName;

            // Unlike the BoreholeReportModel overload, a blank name yields null instead of a
            // title.
            if (string.IsNullOrWhiteSpace(result))
            {
                return null;
            }
            
            if (!result.Contains(model.SensorTitle))
            {
                result = model.SensorTitle + " " + result;
            }
            
            var intervalTitle = model.IntervalTitle;
            if (intervalTitle != null && !result.Contains(intervalTitle))
            {
                intervalTitle = intervalTitle == null ? "" : " [" + intervalTitle + "]";
                result += intervalTitle;
            }

            return result;
        }
    }
}
