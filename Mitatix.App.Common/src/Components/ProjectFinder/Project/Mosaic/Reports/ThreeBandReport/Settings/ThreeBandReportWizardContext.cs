/*
 * Holds the state that a three-band report wizard passes between its steps, and decides when
 * settings and generation may start. ThreeBandReportWizardContext extends the constructed report
 * context with the chosen red, green and blue series, boundaries, averaging options and import
 * choices. CanActivateSettings checks the target report collection and the report name, and
 * CanActivateGeneration adds band and boundary checks on top. A helper matches a colour to its
 * nearest candidate, falling back to a gap colour, and a wrapper exposes an external report
 * collection's fields read-only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.General.SpatialDataAnalysis.Average;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;
using Mitatix.App.Common.Components.ReportManagement.Imports;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings
{
    public static class ThreeBandHelperExtensions
    {
        /// <summary>
        /// A white mineral that callers can pass as the gap argument of GetClosestColor.
        /// </summary>
        public static Mineral Gap = new Mineral { R = 255, G = 255, B = 255, Title = "No Litholog" };

        public static IHaveColour GetClosestColor(this IHaveColour item, IEnumerable<IHaveColour> colours,
            IHaveColour gap)
        {
            // A null candidate list, or an item with any negative channel, returns the supplied
            // gap; otherwise the candidate with the smallest DistanceToSquared to the item wins.
            // For example, an item with R = -1, G = 40, B = 40 is a gap whatever the list holds.
            if (colours == null || item.IsGap()) return gap;
            return colours.MinBy(x => item.DistanceToSquared(x));
        }

        private static bool IsGap<T>(this T item) where T : IHaveColour
        {
            if (item.R < 0 || item.G < 0 || item.B < 0) return true;
            return false;
        }
    }

    public class ThreeBandReportWizardContext : ConstructedReportContext, IThreeBandReportSettingRequirements,
        IThreeBandReportInformationRequirements
    {
        public bool IsBoreholeReportSelected { get; set; } = true;

        public ObservableCollection<DepthReportDisplayModel> LinkableDepthReports { get; set; }
        public ColorPaletteDisplayModel SelectedColorPalette { get; set; }
        public ThreeBandItem Red { get; set; }
        public ThreeBandItem Green { get; set; }
        public ThreeBandItem Blue { get; set; }
        public int MovingAverageWindowSize { get; set; }
        public int UniqueBoundaryCount { get; set; }
        public IEnumerable<BoundaryDisplay> Boundaries { get; set; }
        public bool ImportIntoExistingReportGroup { get; set; }
        public bool ImportIntoNewReportGroup { get; set; }
        public bool HasExternalReportCollections { get; set; }
        public ExternalReportCollection SelectedExternalReportCollection { get; set; }
        public string ReportNameValidation { get; set; }
        public bool DidAssignConstructionToRGB { get; set; }
        public bool HasReportNameError { get; set; }
        public SelectableReportType SelectedReportType { get; set; }
        public List<SelectableReportType> ReportTypes { get; set; }
        public bool IsProjectReportSelected { get; set; }
        public bool IsReplaceReportsSelected { get; set; }
        public bool IsCreateIfNotExistSelected { get; set; }
        public AverageMethodDto AveragingMethod { get; set; }

        /// <summary>
        /// Id of the imported report holding the generated set, the path of its data on disk, and
        /// that data once read.
        /// </summary>
        public string SetReportId { get; set; }
        /// <summary>
        /// Instance id of the RGB plot this saved entry belongs to.
        /// </summary>
        public string UniqueId { get; set; }
        public string SetDataPath { get; set; }
        public string Data { get; set; }

        public bool CanActivateSettings()
        {
            // Settings need a three-band collection that already has an _id and a non-blank report
            // name, so a freshly built collection with no _id fails here. Past that, a private
            // collection is accepted as is, while any other must carry a
            // ThreeBandReportConstruction.
            if (ExternalReportCollection != null && ExternalReportCollection.ReportType == ReportType.ThreeBand &&
                ExternalReportCollection._id != null && !string.IsNullOrWhiteSpace(ReportName))
            {
                if (ExternalReportCollection?.IsPrivate ?? false)
                    return true;
                return ExternalReportCollection?.Construction?.ObjectType == nameof(ThreeBandReportConstruction);
            }

            return false;
        }

        public bool CanActivateGeneration()
        {
            // Generation also needs a series on each of the three bands and at least one boundary,
            // so a null Boundaries blocks it until boundaries are supplied again.
            return CanActivateSettings() && Red?.SelectedSeries != null && Green?.SelectedSeries != null &&
                   Blue?.SelectedSeries != null && Boundaries?.Any() == true;
        }

        public override string GetReportData()
        {
            // Serializes the current boundaries through the base class overload.
            return GetReportData(Boundaries);
        }

        public override ReportConstruction GetReportConstruction()
        {
            // Builds the saved construction from this context's settings.
            return ThreeBandReportConstruction.GetConstruction(this);
        }
    }

  /// <summary>
  /// Read-only view over an ExternalReportCollection: most members forward to the wrapped instance,
  /// while IsPrivate and IsRgbReport are computed here.
  /// </summary>
  public class ThreeBandDisplayExternalReportCollection
    {
        public ThreeBandDisplayExternalReportCollection(ExternalReportCollection original)
        {
            Original = original;
        }

        public ExternalReportCollection Original { get; }

        public string _id => Original._id;

        public string ProjectId => Original.ProjectId;

        public string FileTypeId => Original.FileTypeId;

        public string DisplayName => Original.DisplayName;
        public ReportType ReportType => Original.ReportType;
        public Dictionary<string, string> BoreholeStatus => Original.BoreholeStatus;

        /// <summary>
        /// Written through Newtonsoft's UnixDateTimeConverter, so the timestamp serializes as
        /// seconds since the Unix epoch rather than as a date string.
        /// </summary>
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DateModified => Original.DateModified;

        /// <summary>
        /// Private means the collection has no file type id; this value is left out of JSON, as is
        /// Status.
        /// </summary>
        [JsonIgnore] public bool IsPrivate => string.IsNullOrWhiteSpace(FileTypeId);

        [JsonIgnore] public string Status => Original.Status;

        public ReportConstruction Construction => Original.Construction;

        public string Description => Original.Description;

        public bool IsRgbReport => Construction?.ObjectType == nameof(ThreeBandReportConstruction);
    } 
}
