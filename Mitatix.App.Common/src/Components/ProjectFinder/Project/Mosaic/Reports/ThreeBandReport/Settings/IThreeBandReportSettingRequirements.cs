/*
 * Gives the three-band settings step what it reads. That is the depth reports it can link, a
 * colour palette, one ThreeBandItem each for red, green and blue, a moving average window size,
 * the report's identity, and the boundaries to show.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;
using IXTADOR.Shared.Services.General.Colour;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings
{
    public interface IThreeBandReportSettingRequirements
    {

        ObservableCollection<DepthReportDisplayModel> LinkableDepthReports { get;}
        ColorPaletteDisplayModel SelectedColorPalette { get; }
        ThreeBandItem Red { get; }
        ThreeBandItem Green { get; }
        ThreeBandItem Blue { get; }
        int MovingAverageWindowSize { get; }
        string ProjectId { get; }
        string BoreholeId { get; }
        string ReportName { get; }
        string ReportDescription { get; }

        IEnumerable<BoundaryDisplay> Boundaries { get; }
    }
}
