/*
 * Holds one project workspace, with its options, layers, reports, core logs, boundary configs and
 * per-series settings, as a JSON-serializable object whose JsonIgnore members Newtonsoft leaves
 * out. EmptyWorkspace gives a fresh instance with empty collections to fill. Copy yields a
 * workspace with new collections whose layers, reports, series and options come from their own
 * Copy methods while other objects are shared. ClearSeriesRange resets one series entry found by
 * lower-cased name.
 */
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.Workspace.DataTransferObjects
{
    public class WorkspaceDTO
    {
        /// <summary>
        /// Built anew on each read, so callers may change it freely; Series is left null here.
        /// </summary>
        public static WorkspaceDTO EmptyWorkspace
        {
            get
            {
                return new WorkspaceDTO()
                {
                    Layers = new List<WorkspaceLayer>(),
                    Graphs = new List<WorkspaceReport>(),
                    CoreLogs = new List<WorkspaceCoreLog>(),
                    BoundaryDataReports = new List<BoundaryViewConfig>(),
                    Options = new WorkspaceOptionsDTO(),
                };
            }
        }

        public string _id { get; set; }

        public string ProjectId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public bool IsDefault { get; set; }

        public List<WorkspaceLayer> Layers { get; set; }
        public List<WorkspaceCoreLog> CoreLogs { get; set; }
        public List<BoundaryViewConfig> BoundaryDataReports { get; set; }

        public BoundaryViewConfig CrossReport { get; set; }

        [JsonIgnore]
        public BoundaryViewConfig BoundaryLayerConfig { get; set; }


        [JsonIgnore]
        public List<string> ImportedReports { get; set; } = new List<string>();

        [JsonIgnore]
        public static string ShareIdPrefix = "sharelink_";

        [JsonIgnore]
        public DateTime ReportOrderChanged { get; set; } = DateTime.MinValue;

        public List<WorkspaceReport> Graphs { get; set; }

        /// <summary>
        /// ClearSeriesRange looks keys up in lower case, so an entry stored under "Gamma" is not
        /// found by that method.
        /// </summary>
        public Dictionary<string, WorkspaceSeriesContainer> Series { get; set; }

        /// <summary>
        /// The depth interval the user chose for this workspace's reports; null or 0 when none.
        /// </summary>
        public int? Depth { get; set; }

        //clears the range of the selected series to default
        public void ClearSeriesRange(string seriesName)
        {
            // Blank names and a null dictionary are silent no-ops rather than errors.
            if (string.IsNullOrWhiteSpace(seriesName))
            {
                return;
            }

            if (Series is null)
            {
                return;
            }

            var smallId = seriesName.ToLowerInvariant();
            WorkspaceSeriesContainer container = null;
            if (Series.TryGetValue(smallId, out container))
            {
                // Only the range is reset; the container stays in the dictionary.
                container.Range = null;
            }
        }

        public AccessControlDTO AccessControl { get; set; }

        public WorkspaceOptionsDTO Options { get; set; }

        public WorkspaceDTO Copy()
        {
            var r = new WorkspaceDTO();
            r._id = _id;
            r.ProjectId = ProjectId;
            r.Title = Title;
            r.Description = Description;
            r.IsDefault = IsDefault;
            // Null collections and options in the source become empty ones, so these members of
            // the copy are never null.
            r.Options = this.Options?.Copy() ?? new WorkspaceOptionsDTO();
            r.Layers = this.Layers?.Select(x => x.Copy())?.ToList() ?? new List<WorkspaceLayer>();
            r.Graphs = this.Graphs?.Select(x => x.Copy())?.ToList() ?? new List<WorkspaceReport>();
            // A series value whose Copy result is not a WorkspaceSeriesContainer ends up null,
            // since the cast uses as.
            r.Series = this.Series?.Select(x => new KeyValuePair<string, WorkspaceSeriesContainer>(x.Key, x.Value.Copy() as WorkspaceSeriesContainer))?.ToDictionary((x) => x.Key, (y) => y.Value) ?? new Dictionary<string, WorkspaceSeriesContainer>();
            // Only CoreLogName is carried over; UniqueId is null in the copied entries.
            r.CoreLogs = this.CoreLogs?.Select(x => new WorkspaceCoreLog()
            {
                CoreLogName = x.CoreLogName
            })?.ToList() ?? new List<WorkspaceCoreLog>();
            r.BoundaryDataReports = this.BoundaryDataReports?.Select(x => x)?.ToList() ?? new List<BoundaryViewConfig>();

            r.ImportedReports = this.ImportedReports.Select(x => x).ToList();
            // CrossReport, BoundaryLayerConfig and AccessControl are the same objects as in the
            // source, so edits through one workspace show in the other; ReportOrderChanged and
            // Depth are not copied and stay DateTime.MinValue and null.
            r.CrossReport = this.CrossReport;
            r.BoundaryLayerConfig = this.BoundaryLayerConfig;
            r.AccessControl = this.AccessControl;

            // Order is rewritten to list position on the items of the new list, e.g. orders 3, 7,
            // 9 become 0, 1, 2.
            var count = 0;
            foreach (var item in r.Graphs)
            {
                item.Order = count;
                count++;
            }

            return r;
        }
    }

    public class WorkspaceOptionsDTO
    {
        public bool FocusImageDepth { get; set; }
        public bool ImagesSideBySide { get; set; }

        public WorkspaceOptionsDTO Copy()
        {
            return new WorkspaceOptionsDTO()
            {
                FocusImageDepth = this.FocusImageDepth,
                ImagesSideBySide = this.ImagesSideBySide
            };
        }

        /// <summary>
        /// True for the same instance, false for null, otherwise equal only when both flags match.
        /// </summary>
        public bool IsSame(WorkspaceOptionsDTO other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other == null)
            {
                return false;
            }

            return this.FocusImageDepth == other.FocusImageDepth
                 && this.ImagesSideBySide == other.ImagesSideBySide;
        }

    };

    public class WorkspaceCoreLog
    {
        public string CoreLogName { get; set; }

        public string UniqueId { get; set; }
    }
}
