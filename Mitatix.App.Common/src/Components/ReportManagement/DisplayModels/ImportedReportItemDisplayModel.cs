/*
 * Presents one external report collection as a list item. It merges the shared collection's state
 * with any local imported reports for it to produce a display name with borehole counts and a
 * status text. The shared, processing and editable flags are fixed in the constructor, while
 * DisplayName and StatusDescription are recomputed on each read from the current flags and
 * collections. The owner assigns the delete and edit commands, and deletion counts as available
 * once a delete command is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using Mitatix.App.Common.Components.ProjectFinder;
using Mitatix.App.Common.Components.ReportManagement.Actions;
using Mitatix.App.Common.Components.ReportManagement.Imports;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;

namespace Mitatix.App.Common.Components.ReportManagement.DisplayModels
{
    // ReSharper disable once UnusedMember.Global
    public class ImportedReportItemDisplayModel : SelectableReportType
    {
        public ImportedReportItemDisplayModel(ExternalReportCollection externalReportCollection,
            bool canEdit, Dictionary<string, ImportedReport> matchingLocalReports)
            : base(externalReportCollection.ReportType)
        {
            ReportName = externalReportCollection.DisplayName;
            ExternalCollection = externalReportCollection;
            // A null dictionary becomes an empty one, so the Any and Count calls below never see
            // null.
            LocalReports = matchingLocalReports ?? new Dictionary<string, ImportedReport>();
            HasLocalVersion = LocalReports.Any();
            // True when any borehole status value equals exactly "Processing".
            IsProcessing = externalReportCollection.BoreholeStatus.Any(x => x.Value == "Processing");
            IsShared = !externalReportCollection.IsPrivate;
            IsEditable = canEdit;
        }

        public bool IsEditable { get; }

        public string ReportName { get; }
        public bool IsShared { get; }
        public bool IsProcessing { get; }
        /// <summary>
        /// Settable, and not updated automatically if LocalReports is replaced later.
        /// </summary>
        public bool HasLocalVersion { get; set; }


        public bool HasBothVersions => HasLocalVersion && IsShared;

        public string DisplayName => GetDisplayName();
        public string StatusDescription => GetStatusDescription();

        /// <summary>
        /// Example: ReportName "Logs" with 3 borehole statuses and 1 local report gives "Logs (3
        /// boreholes + 1 local)". A count of 0 or 1 takes no "s".
        /// </summary>
        private string GetDisplayName()
        {
            if (HasBothVersions)
            {
                var numberShared = ExternalCollection?.BoreholeStatus.Count ?? 0;
                var sharedCountSuffix = numberShared > 1 ? "s" : string.Empty;
                var numberLocal = LocalReports?.Count ?? 0;
                var localCountSuffix = numberLocal > 1 ? "s" : string.Empty;
                return
                    $"{ReportName} ({numberShared} borehole{sharedCountSuffix} + {numberLocal} local{localCountSuffix})";
            }
            if (HasLocalVersion)
            {
                var number = LocalReports?.Count ?? 0;
                var suffix = number > 1 ? "s" : string.Empty;
                // Example: 2 local reports gives "Logs (local only, 2 boreholes)".
                return $"{ReportName} (local only, {number} borehole{suffix})";
            }

            if (IsShared)
            {
                var number = ExternalCollection?.BoreholeStatus.Count ?? 0;
                var suffix = number > 1 ? "s" : string.Empty;
                return $"{ReportName} ({number} borehole{suffix})";
            }

            // A private collection with no local reports shows just its name.
            return ReportName;
        }

        private string GetStatusDescription()
        {
            // Processing takes precedence over every other status.
            if (IsProcessing)
            {
                return "Processing";
            }
            if (HasBothVersions)
            {
                return "Local and shared versions available";
            }
            if (HasLocalVersion)
            {
                return "Local version only";
            }
            if (IsShared)
            {
                return "Shared version";
            }
            // Empty when the collection is private and no local report exists.
            return "";
        }

        public ExternalReportCollection ExternalCollection { get; set; }

        public Dictionary<string, ImportedReport> LocalReports { get; set; }

        /// <summary>
        /// Follows DeleteCommand, so it changes whenever the owner sets or clears that command.
        /// </summary>
        public bool CanDelete => DeleteCommand != null;
        
        public ICommand DeleteCommand { get; set; }

        public ICommand EditCommand { get; set; }
    }
}
