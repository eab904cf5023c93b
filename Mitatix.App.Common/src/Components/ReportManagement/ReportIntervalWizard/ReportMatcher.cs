/*
 * Finds, for each borehole in a project state, the imported report whose name matches a shared
 * collection's display name, ignoring case, and returns those reports keyed by borehole name;
 * boreholes with no imported reports or no match are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ReportManagement.Messages;
using Newtonsoft.Json.Linq;

namespace Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard
{
    public static class ReportMatcher
    {
        public static Dictionary<string, ImportedReport> FindLocalVersions(
            ExternalReportCollection sharedCollection, ProjectState projectState)
        {
            var boreholeReports = new Dictionary<string, ImportedReport>();
            foreach (var state in projectState.Boreholes.Values)
            {
                // Only the first match per borehole is taken, and a null ImportedReports list
                // gives null here, so that borehole is skipped.
                var foundState = state.Reports.ImportedReports?.FirstOrDefault(ir =>
                    ir.Name.Equals(sharedCollection.DisplayName, StringComparison.OrdinalIgnoreCase));
                if (foundState != null)
                {
                    // Borehole names become dictionary keys, so two boreholes with the same Name
                    // would make Add throw.
                    boreholeReports.Add(state.Name, foundState);
                }
            }

            return boreholeReports;
        }
    }
}
