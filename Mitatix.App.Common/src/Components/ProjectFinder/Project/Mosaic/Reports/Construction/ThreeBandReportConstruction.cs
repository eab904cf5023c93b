/*
 * Builds the saved description of a three-band report. Each GetConstruction overload creates one
 * ThreeBandReportConstruction whose Reports list holds one ReportComposition per band, produced by
 * ConvertToReportComposition from a depth report and its selected series. The first overload takes
 * each piece as a separate argument and converts the averaging method through
 * AverageMethodDto.Convert. The second reads the bands and settings from a wizard context, passing
 * each band item through the private helper. Each composition picks a sensor, copies the report's
 * identifying and display fields, and then replaces its title with a save title computed from the
 * filled object.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.SpatialDataAnalysis.Average;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction
{
    /// <summary>
    /// Saved description of a report mixing three series as red, green and blue bands.
    /// </summary>
    public class ThreeBandReportConstruction : ReportConstruction
    {
        /// <summary>
        /// Backs the ObjectType default, so every new instance carries this type string unless the
        /// setter is used.
        /// </summary>
        public const string _ObjectType = "ThreeBandReportConstruction";

        public override string ObjectType { get; set; } = _ObjectType;
        /// <summary>
        /// Copied from the caller as given; no range check is made here.
        /// </summary>
        public int MovingAverageWindowSize { get; set; }
        public AverageMethodDto DataAveragingMethod { get; set; }
        public string ColorPalette { get; set; }
        public int UniqueBoundaryCount { get; set; }

        /// <summary>
        /// Ordinal values 0, 1 and 2 line up with the positions of the Red, Green and Blue entries
        /// in Reports.
        /// </summary>
        public enum ConstructionBand
        {
            Red,
            Green,
            Blue
        }

        /// <summary>
        /// The Reports list is always red, green, blue in that order; readers rely on position to
        /// know which band each entry feeds.
        /// </summary>
        internal static ThreeBandReportConstruction GetConstruction(
            DepthReportDisplayModel redSelectedLinkableDepthReport,
            DepthSeries selectedRedSeries,
            DepthReportDisplayModel greenSelectedLinkableDepthReport,
            DepthSeries selectedGreenSeries,
            DepthReportDisplayModel blueSelectedLinkableDepthReport,
            DepthSeries selectedBlueSeries,
            ColorPaletteDisplayModel selectedColorPalette,
            IAverageMethod selectedDataAveragingMethod,
            int movingAverageWindowSize,
            int uniqueBoundaryCount)
        {
            // This overload takes ColorPalette from the selected palette's title.
            return new ThreeBandReportConstruction
            {
                Reports = new List<ReportComposition>
                {
                    ConvertToReportComposition(redSelectedLinkableDepthReport, selectedRedSeries),
                    ConvertToReportComposition(greenSelectedLinkableDepthReport, selectedGreenSeries),
                    ConvertToReportComposition(blueSelectedLinkableDepthReport, selectedBlueSeries)
                },
                MovingAverageWindowSize = movingAverageWindowSize,
                DataAveragingMethod = AverageMethodDto.Convert(selectedDataAveragingMethod),
                ColorPalette = selectedColorPalette?.Title,
                UniqueBoundaryCount = uniqueBoundaryCount
            };
        }

        /// <summary>
        /// Same band order as the other overload, but the palette title is taken from the wizard
        /// context and the averaging method is used as given.
        /// </summary>
        internal static ThreeBandReportConstruction GetConstruction(ThreeBandReportWizardContext threeBandReportWizardContext)
        {
            // SelectedColorPalette is dereferenced without a null check, so the context must hold
            // a palette. The other overload instead stores a null ColorPalette when no palette is
            // given.
            return new ThreeBandReportConstruction
            {
                Reports = new List<ReportComposition>
                {
                    ConvertToReportComposition(threeBandReportWizardContext.Red),
                    ConvertToReportComposition(threeBandReportWizardContext.Green),
                    ConvertToReportComposition(threeBandReportWizardContext.Blue)
                },
                MovingAverageWindowSize = threeBandReportWizardContext.MovingAverageWindowSize,
                ColorPalette = threeBandReportWizardContext.SelectedColorPalette.Title,
                UniqueBoundaryCount = threeBandReportWizardContext.UniqueBoundaryCount,
                DataAveragingMethod = threeBandReportWizardContext.AveragingMethod
            };
        }


        /// <summary>
        /// The item must be non-null; its report and series go unchanged to the public overload.
        /// </summary>
        private static ReportComposition ConvertToReportComposition(ThreeBandItem item) => 
            ConvertToReportComposition(item.SelectedLinkableDepthReport, item.SelectedSeries);

        /// <summary>
        /// Sensor defaults to ThermalBand when neither display options nor a file are available.
        /// </summary>
        public static ReportComposition ConvertToReportComposition(DepthReportDisplayModel depthReport, DepthSeries selectedSeries)
        {
            // The sensor is chosen in priority order: display options first, then the file's
            // sensor id, and ThermalBand only when neither is present.
            var sensor = IXTADOR.Shared.Services.Sensor.ThermalBand;
            // BaseReportViewModel is read here without a null check, so depthReport and its
            // BaseReportViewModel must both be set.
            if (depthReport.BaseReportViewModel.ReportDisplayOptions != null)
            {
                sensor = depthReport.BaseReportViewModel.ReportDisplayOptions.SensorId;
            }
            else if (depthReport.BaseReportViewModel?.Model?.File != null)
            {
                // The ?. chain yields a nullable value, so .Value throws InvalidOperationException
                // if the file has no sensor id. Otherwise the number is cast straight to the
                // Sensor enum.
                var sensorId = depthReport.BaseReportViewModel?.Model?.File?.SensorId;
                sensor = (IXTADOR.Shared.Services.Sensor)sensorId.Value;
            }

            // VisibleSeries starts with just the selected series name, and HiddenSeries starts
            // empty. When selectedSeries is null, the set holds a single null entry. FileTypeId
            // reads depthReport.ViewModel without ?., so ViewModel must be non-null even though
            // ProjectId and BoreholeId tolerate null.
            var reportComposition = new ReportComposition
            {
                ProjectId = depthReport.ViewModel?.ProjectId,
                BoreholeId = depthReport.ViewModel?.BoreholeId,
                Title = depthReport.Title,
                ReportName = depthReport.ReportName,
                ReportDescription = depthReport.ReportDescription,
                AliasName = depthReport.AliasName,
                SensorType = depthReport.SensorType,
                SelectedSeries = selectedSeries?.Name,
                VisibleSeries = new HashSet<string>{selectedSeries?.Name},
                HiddenSeries = new HashSet<string>(),
                UniqueId = depthReport.UniqueId,
                FileTypeId = depthReport.ViewModel.FileId,
                Sensor = sensor,
                Interval = depthReport.Interval,
                SensorTitle = depthReport.SensorTitle,
                IntervalTitle = depthReport.IntervalTitle
            };
            // Save title is derived after every field is filled, overwriting the plain title set
            // above.
            reportComposition.Title = ReportComposition.GetSaveTitle(reportComposition);

            // The caller decides the band by the position where it puts this result in Reports.
            return reportComposition;
        }
    }
}
