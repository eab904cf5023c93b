/*
 * Builds a saveable description of a range heatmap report from what the view currently shows.
 * GetConstruction stores the chosen palette's title, a single ReportComposition for the displayed
 * depth series, and the slider items converted to categorization items. GetReportComposition
 * copies identifying and display fields from the base report. GetBoundaries passes the series and
 * slider items to RangeHeatmapHelpers to compute the heatmap boundaries.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.Settings;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.RangeHeatmap;
using Mitatix.App.Common.UserControls;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction
{
    internal class RangeHeatmapReportConstruction : ReportConstruction
    {
        /// <summary>
        /// Default value of ObjectType below, so every new instance reports this kind unless the
        /// property is reassigned.
        /// </summary>
        public const string _ObjectType = "RangeHeatmapReportConstruction";


        public override string ObjectType { get; set; } = _ObjectType;

        public string ColorPalette { get; set; }

        public List<CategorizationItem> CategorizationItems { get; set; }

        public static RangeHeatmapReportConstruction GetConstruction(
            BaseReportViewModel baseReport,
            DepthSeries depthSeries,
            ObservableCollection<MultiSliderItem> editableItems,
            ColorPaletteDisplayModel selectedColorPalette)
        {
            // Exactly one composition is stored, for the single series on screen.
            // selectedColorPalette and editableItems are dereferenced here, so both must be
            // non-null.
            return new RangeHeatmapReportConstruction
            {
                ColorPalette = selectedColorPalette.Title,
                Reports = new List<ReportComposition>
                {
                    GetReportComposition(baseReport, depthSeries)
                },
                CategorizationItems = editableItems.ToCategorizationItem()
            };
        }

        private static ReportComposition GetReportComposition(BaseReportViewModel baseReport, DepthSeries series)
        {
            IXTADOR.Shared.Services.Sensor sensor;
            // Display options take priority over the file's own sensor id, and only the fallback
            // casts the file's id to the Sensor type.
            if (baseReport.ReportDisplayOptions != null)
            {
                sensor = baseReport.ReportDisplayOptions.SensorId;
            }
            else
            {
                sensor = (IXTADOR.Shared.Services.Sensor)baseReport.Model.File.SensorId;
            }

            // The series is named as both visible and selected, and the hidden set is empty, so
            // the saved report shows just this one series. The Title set here is provisional.
            var reportComposition = new ReportComposition
            {
                Title = baseReport.Title,
                VisibleSeries = new HashSet<string>(new[] { series.Name }),
                HiddenSeries = new HashSet<string>(),
                UniqueId = baseReport.FileId,
                FileTypeId = baseReport.FileId,
                Sensor = sensor,
                Interval = baseReport.Model.Interval,
                ProjectId = baseReport.Model.ProjectId,
                BoreholeId = baseReport.Model.BoreholeId,
                SelectedSeries = series.Name,
                SensorTitle = baseReport?.SensorTitle,
                IntervalTitle = baseReport?.Model?.IntervalTitle,
                AliasName = baseReport.AliasName,
                ReportName = baseReport.ReportName,
                ReportDescription = baseReport.ReportDescription,
                SensorType = baseReport.SensorType
            };

            // GetSaveTitle receives the finished composition, so it must run after every field is
            // assigned. Its result replaces the raw title copied above.
            reportComposition.Title = ReportComposition.GetSaveTitle(reportComposition);
            return reportComposition;
        }

        /// <summary>
        /// Delegates entirely to RangeHeatmapHelpers, which computes a new list on each call.
        /// </summary>
        public static List<BoundaryDisplay> GetBoundaries(
            DepthSeries depthSeries,
            ObservableCollection<MultiSliderItem> editableItems,
            ColorPaletteDisplayModel selectedColorPalette)
        {
            return RangeHeatmapHelpers.GetRangeHeatmapBoundaries(depthSeries, editableItems);
        }
    }
}
