/*
 * Moves graph settings from older fields into current ones, changing the workspace objects in
 * place and handing back the same sequence it was given.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Actions
{
    public class LoadWorkspacesBridge
    {
        public IEnumerable<WorkspaceDTO> HandleDeprecatedProperties(IEnumerable<WorkspaceDTO> workspaces)
        {
            FixHeatmapGraphs(workspaces);
            return workspaces;
        }

        /// <summary>
        /// A graph of type Heatmap becomes GRAPH with Heatmap set. UseUniqueColours true becomes
        /// Settings.OverrideGraphColours true, and UseUniqueColours is cleared. For example, a
        /// Heatmap graph with UseUniqueColours true leaves as GRAPH, with Heatmap true,
        /// OverrideGraphColours true and UseUniqueColours false; running the method again changes
        /// nothing.
        /// </summary>
        private static void FixHeatmapGraphs(IEnumerable<WorkspaceDTO> workspaces)
        {
            foreach (var workspace in workspaces)
            {
                if (workspace.Graphs != null)
                {
                    foreach (var graph in workspace.Graphs)
                    {
                        if (graph?.Settings?.GraphType == ReportDisplayType.Heatmap)
                        {
                            graph.Settings.GraphType = ReportDisplayType.GRAPH;
                            graph.Settings.Heatmap = true;
                        }

                        // A graph with UseUniqueColours set but no Settings keeps its flag, since
                        // there is nowhere to move it; null graphs are skipped by both checks.
                        if (graph?.UseUniqueColours == true && graph.Settings != null)
                        {
                            graph.Settings.OverrideGraphColours = true;
                            graph.UseUniqueColours = false;
                        }
                    }
                }
            }
        }
    }
}
