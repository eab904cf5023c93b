/*
 * Converts the workspace's graph colour override settings into the report service's settings type.
 * Only the selected colour palette is carried over.
 */
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Extensions
{
    public static class WorkspaceReportSettingsExtensions
    {
        public static OverrideGraphColoursSettings WorkspaceToReportGraphColorsSettings(this OverrideGraphColorsSettings graphColorsSettings)
        {
            return new OverrideGraphColoursSettings
            {
                SelectedColorPalette = graphColorsSettings.ColorPalette
            };
        }
    }
}
