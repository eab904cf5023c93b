/*
 * Stores and looks up per-series display settings (title, description, range) in a workspace,
 * keyed by the lower-cased series name. Each key maps to a container whose own fields are the
 * all-series defaults and whose Series list holds overrides scoped to a sensor or to a sensor and
 * report pair. Setters build or receive an entry, pass it with the entry it replaces to
 * GetUpdatedWorkspaceSeriesContainer, and write the result back under the key. Getters try a
 * report match, then a sensor match, then fall back to the container.
 */
using System;
using System.Linq;

namespace IXTADOR.Shared.Services.Workspace.DataTransferObjects
{
    /// <summary>
    /// Extension methods for managing workspace series containers
    /// </summary>
    public static class WorkspaceSeriesExtensions
    {
        /// <summary>
        /// Creates or updates the appropriate WorkspaceSeriesContainer for a series
        /// </summary>
        public static WorkspaceSeriesContainer GetUpdatedWorkspaceSeriesContainer(
            this WorkspaceSeriesContainer container, 
            WorkspaceSeriesExtended series, 
            WorkspaceSeriesExtended previousSeries, 
            string originalName)
        {
            // if container is null we either need to make a new one (if we are settings an all-series prop) or add a new series to the container
            if (container == null)
            {
                // A new container always has all-series scope; for a scoped entry it takes
                // originalName as title and leaves description and range empty, so only the
                // override carries the settings.
                var newContainer = new WorkspaceSeriesContainer()
                {
                    Title = series.SettingScope.Scope == WorkspaceSaveScope.AllSeries ? series.Title : originalName,
                    Description = series.SettingScope.Scope == WorkspaceSaveScope.AllSeries ? series.Description : null,
                    Range = series.SettingScope.Scope == WorkspaceSaveScope.AllSeries ? series.Range : null,
                    SettingScope = new WorkspaceSeriesScopeIdentifier() { Scope = WorkspaceSaveScope.AllSeries },
                    Series = new System.Collections.Generic.List<WorkspaceSeriesExtended>()
                };
                container = newContainer;

                // if it's an all-series prop only don't add the series
                if (series.SettingScope.Scope != WorkspaceSaveScope.AllSeries)
                {
                    container.Series.Add(series);
                }
                
                return container;
            }

            // If this is an all-series update, replace everything
            if (series.SettingScope.Scope == WorkspaceSaveScope.AllSeries)
            {
                // An all-series update rewrites the defaults but leaves the Series list and its
                // overrides untouched.
                container.Title = series.Title;
                container.Description = series.Description;
                container.Range = series.Range;
                container.SettingScope = new WorkspaceSeriesScopeIdentifier() { Scope = WorkspaceSaveScope.AllSeries };
            }
            else
            {
                // Find existing series with same scope and context, or add new one
                if (container.Series == null) {
                    // Lazily initialize the series list if we're not doing an all-series update
                    container.Series = new System.Collections.Generic.List<WorkspaceSeriesExtended>();
                }
                else
                {
                    // Keeps at most one override per sensor, or per sensor and report: matching
                    // entries are dropped before the new one is added, with titles compared
                    // ignoring case.
                    container.Series.RemoveAll(s => IsSameScopeAndContext(s, series));
                }
                container.Series.Add(series);
            }

            // Remove different settings that get overwritten by the new one
            if (previousSeries != null && container.Series != null && container.Series.Contains(previousSeries))
            {
                // The previous entry goes only when its scope is not lower than the new one in
                // WorkspaceSaveScope's member order, so this depends on how that enum is numbered.
                if (previousSeries.SettingScope.Scope >= series.SettingScope.Scope)
                {
                    container.Series.Remove(previousSeries);
                }
            }

            return container;
        }

        /// <summary>
        /// All-series and any other scope never match, so RemoveAll only replaces sensor or report
        /// overrides.
        /// </summary>
        private static bool IsSameScopeAndContext(WorkspaceSeriesExtended existing, WorkspaceSeriesExtended newSeries)
        {
            if (existing.SettingScope.Scope != newSeries.SettingScope.Scope)
                return false;

            switch (existing.SettingScope.Scope)
            {
                case WorkspaceSaveScope.Sensor:
                    return string.Equals(existing.SettingScope.SensorTitle, newSeries.SettingScope.SensorTitle, StringComparison.OrdinalIgnoreCase);
                
                case WorkspaceSaveScope.Report:
                    return string.Equals(existing.SettingScope.SensorTitle, newSeries.SettingScope.SensorTitle, StringComparison.OrdinalIgnoreCase) &&
                           string.Equals(existing.SettingScope.ReportName, newSeries.SettingScope.ReportName, StringComparison.OrdinalIgnoreCase);
                
                default:
                    return false;
            }
        }

        /// <summary>
        /// A report override must match both report name and sensor title, a sensor override the
        /// sensor title; these use ==, so unlike replacement matching they are case-sensitive. A
        /// stored container is the fallback even with no overrides; null comes back only for no
        /// workspace, no series map, a blank name or nothing under the key.
        /// </summary>
        public static WorkspaceSeriesExtended GetSeriesOrNull(this WorkspaceDTO workspace, string seriesName, string sensorTitle = null, string reportName = null)
        {
            if (workspace?.Series == null || string.IsNullOrWhiteSpace(seriesName))
                return null;

            var key = seriesName.ToLowerInvariant();
            
            // Try to find any settings for the given series name
            if (!workspace.Series.TryGetValue(key, out WorkspaceSeriesContainer container) || container == null)
                return null;

            // If we have a container, return the first item in the Series list that matches the report name and sensor
            if (container.Series?.Count > 0)
            {
                // Try report-specific first
                if (!string.IsNullOrWhiteSpace(reportName))
                {
                    // sensorTitle may be null here, and then matches only overrides stored with a
                    // null sensor title.
                    var reportSpecific = container.Series.FirstOrDefault(s => 
                        s.SettingScope?.Scope == WorkspaceSaveScope.Report &&
                        s.SettingScope.ReportName == reportName && 
                        s.SettingScope.SensorTitle == sensorTitle);
                    if (reportSpecific != null)
                        return reportSpecific;
                }

                // Try sensor-specific next
                if (!string.IsNullOrWhiteSpace(sensorTitle))
                {
                    var sensorSpecific = container.Series.FirstOrDefault(s => 
                        s.SettingScope?.Scope == WorkspaceSaveScope.Sensor && 
                        s.SettingScope.SensorTitle == sensorTitle);
                    if (sensorSpecific != null)
                        return sensorSpecific;
                }
            }

            // Fall back to all-series defaults
            return container;
        }

        /// <summary>
        /// Sets the series range for an existing processed series
        /// </summary>
        public static void SetSeriesRange(this WorkspaceDTO workspace, string seriesName, SeriesRange seriesRange, string sensorTitle = null, string reportName = null)
        {
            if (string.IsNullOrWhiteSpace(seriesName))
                return;

            if (workspace == null)
                return;

            // An absent series map is created so the first entry can be stored.
            if (workspace.Series == null)
            {
                workspace.Series = new System.Collections.Generic.Dictionary<string, WorkspaceSeriesContainer>();
            }

            var key = seriesName.ToLowerInvariant();
            workspace.Series.TryGetValue(key, out var existingWorkspaceSeriesContainer);

            // Determine scope based on provided parameters
            var scope = WorkspaceSaveScope.AllSeries;
            // A report name wins over a sensor title, and a report-scoped entry still keeps the
            // sensor title that report lookups also match on; with neither, the range becomes the
            // all-series default. Example: "NDVI" with sensorTitle "S1" and nothing stored creates
            // a container titled "NDVI" with no range, holding one sensor override with the new
            // range.
            if (!string.IsNullOrWhiteSpace(reportName))
            {
                scope = WorkspaceSaveScope.Report;
            }
            else if (!string.IsNullOrWhiteSpace(sensorTitle))
            {
                scope = WorkspaceSaveScope.Sensor;
            }

            
            // Title and description are carried over from the container's defaults so the override
            // does not reset them; with no container the series name becomes the title.
            var newWorkspaceSeries = new WorkspaceSeriesExtended()
            {
                Title = existingWorkspaceSeriesContainer?.Title ?? seriesName,
                Description = existingWorkspaceSeriesContainer?.Description,
                Range = seriesRange,
                SettingScope = new WorkspaceSeriesScopeIdentifier() 
                { 
                    Scope = scope,
                    SensorTitle = sensorTitle,
                    ReportName = reportName
                }
            };

            WorkspaceSeriesExtended previousSeries = null;

            if (existingWorkspaceSeriesContainer?.Series != null)
            {
                // The entry being replaced must match scope, sensor and report exactly, case
                // included.
                previousSeries = existingWorkspaceSeriesContainer.Series.FirstOrDefault(s => 
                    s.SettingScope.Scope == scope && 
                    s.SettingScope.SensorTitle == sensorTitle && 
                    s.SettingScope.ReportName == reportName);
            }

            existingWorkspaceSeriesContainer = GetUpdatedWorkspaceSeriesContainer(existingWorkspaceSeriesContainer, newWorkspaceSeries, previousSeries, seriesName);
            // Writing back is needed because a new container is returned when none was stored.
            workspace.Series[key] = existingWorkspaceSeriesContainer;
        }

        /// <summary>
        /// Sets the workspace series for an existing processed series
        /// </summary>
        public static void SetSeries(this WorkspaceDTO workspace, string seriesKey, string seriesOriginalName, WorkspaceSeriesExtended series, WorkspaceSeriesExtended previousSeries = null)
        {
            if (string.IsNullOrWhiteSpace(seriesKey) || workspace == null)
                return;

            if (workspace.Series == null)
            {
                workspace.Series = new System.Collections.Generic.Dictionary<string, WorkspaceSeriesContainer>();
            }

            var key = seriesKey.ToLowerInvariant();
            workspace.Series.TryGetValue(key, out var existingWorkspaceSeriesContainer);

            // Unlike SetSeriesRange, the caller supplies both the entry and the one it replaces;
            // seriesOriginalName titles a container created here for a scoped entry.
            existingWorkspaceSeriesContainer = GetUpdatedWorkspaceSeriesContainer(existingWorkspaceSeriesContainer, series, previousSeries, seriesOriginalName);
            workspace.Series[key] = existingWorkspaceSeriesContainer;
        }

        /// <summary>
        /// Finds the workspace series name for a series
        /// If it is set by sensor or report, use that
        /// </summary>
        public static string GetWorkspaceName(this WorkspaceDTO workspace, string seriesName, string sensorTitle, string reportName)
        {
            // Returns the given name when nothing is stored; otherwise follows GetSeriesOrNull's
            // report, then sensor, then default order but returns only the title.
            if (workspace?.Series == null || string.IsNullOrWhiteSpace(seriesName))
                return seriesName;

            var key = seriesName.ToLowerInvariant();
            if (!workspace.Series.TryGetValue(key, out WorkspaceSeriesContainer container) || container == null)
                return seriesName;

            if (container.Series?.Count > 0)
            {
                // Try report-specific first
                if (!string.IsNullOrWhiteSpace(reportName))
                {
                    var reportSpecific = container.Series.FirstOrDefault(s => 
                        s.SettingScope?.Scope == WorkspaceSaveScope.Report &&
                        s.SettingScope.ReportName == reportName && 
                        s.SettingScope.SensorTitle == sensorTitle);
                    if (reportSpecific != null)
                        return reportSpecific.Title;
                }

                // Try sensor-specific next
                if (!string.IsNullOrWhiteSpace(sensorTitle))
                {
                    var sensorSpecific = container.Series.FirstOrDefault(s => 
                        s.SettingScope?.Scope == WorkspaceSaveScope.Sensor && 
                        s.SettingScope.SensorTitle == sensorTitle);
                    if (sensorSpecific != null)
                        return sensorSpecific.Title;
                }
            }

            // Fall back to all-series defaults
            return container.Title;
        }

        public static WorkspaceSeriesScopeIdentifier GetSettingScope(this WorkspaceSeriesExtended series,
            WorkspaceSaveScope? Scope = null, string SensorTitle = null, string ReportName = null)
        {
            // Each explicit argument overrides the matching field of the series' current scope on
            // its own; series or its scope may be null.
            var scope = Scope ?? series?.SettingScope?.Scope;
            var sensor = SensorTitle ?? series?.SettingScope?.SensorTitle;
            var report = ReportName ?? series?.SettingScope?.ReportName;
            return WorkspaceSeriesScopeIdentifier.Create(scope, sensor, report);
        }
    }
}
