/*
 * Builds the WorkspaceReportSettings that a workspace stores for a report. One overload reads a
 * borehole item and recognises two view model kinds. For each kind it copies the graph type and
 * display flags and uses a matching private helper for the colour palette; any other item yields
 * null. The other overload returns fixed defaults for a report picked through a
 * ReportSelectionModel.
 */
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Reports.Models;
using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Factories
{
    public static class WorkspaceReportSettingsFactory
    {
        public static WorkspaceReportSettings CreateWorkspaceReportSettings(IBoreholeItem boreholeItem)
        {
            // BaseReportViewModel is tested first, so an item that passes both type checks takes
            // this branch.
            if (boreholeItem is BaseReportViewModel report)
            {
                WorkspaceReportSettings settings = new WorkspaceReportSettings()
                {
                    GraphType = report.SelectedGraphType?.Type,
                    LinkedReport = null,
                    ShowStatistics = report.ShowStatistics,
                    ShowVerticalLines = report.ShowVerticalLines,
                    ShowRangeHeatmap = report.ShowRangeHeatmap,
                    Normalize = report.NormalizeReport,
                    OverrideGraphColours = report.OverrideGraphColours,
                    FillReport = report.FillReport,
                    Heatmap = report.Heatmap,
                    OverrideGraphColorsSettings = GetOverrideGraphColorsSettings(report),
                    BubbleSize = report.BubbleSize
                };

                return settings;
            }
            else if (boreholeItem is SegmentReportViewModel segment)
            {
                // Segment settings always store ShowStatistics as false and leave BubbleSize
                // unset.
                WorkspaceReportSettings settings = new WorkspaceReportSettings()
                {
                    GraphType = segment.SelectedGraphType?.Type,
                    LinkedReport = null,
                    ShowStatistics = false,
                    ShowVerticalLines = segment.ShowVerticalLines,
                    ShowRangeHeatmap = segment.ShowRangeHeatmap,
                    Normalize = segment.NormalizeReport,
                    OverrideGraphColours = segment.OverrideGraphColours,
                    FillReport = segment.FillReport,
                    Heatmap = segment.Heatmap,
                    OverrideGraphColorsSettings = GetOverrideGraphColorsSettings(segment),
                };

                return settings;
            }
            return null;
        }

        private static OverrideGraphColorsSettings GetOverrideGraphColorsSettings(BaseReportViewModel report)
        {
            // The palette is read from the loaded depth report's override settings and is null
            // when either of those is not loaded.
            var overrideGraphColorsSettings = new OverrideGraphColorsSettings()
            {
                ColorPalette = report.DepthReport?.OverrideGraphColoursSettings?.SelectedColorPalette
            };

            return overrideGraphColorsSettings;
        }

        /// <summary>
        /// Segments carry no palette, so this always returns settings with a null ColorPalette.
        /// </summary>
        private static OverrideGraphColorsSettings GetOverrideGraphColorsSettings(SegmentReportViewModel report)
        {
            var overrideGraphColorsSettings = new OverrideGraphColorsSettings()
            {
                ColorPalette = null
            };

            return overrideGraphColorsSettings;
        }
        /// <summary>
        /// Defaults for a newly chosen report: every flag off except FillReport, BubbleSize 100,
        /// and no OverrideGraphColorsSettings object at all.
        /// </summary>
        public static WorkspaceReportSettings CreateWorkspaceReportSettings(ReportSelectionModel model)
        {
            WorkspaceReportSettings settings = new WorkspaceReportSettings()
            {
                GraphType = model.SelectedGraphType?.Type,
                LinkedReport = null,
                ShowStatistics = false,
                ShowVerticalLines = false,
                ShowRangeHeatmap = false,
                Normalize = false,
                OverrideGraphColours = false,
                FillReport = true,
                Heatmap = false,
                BubbleSize = 100
            };

            return settings;
        }
    }
}
