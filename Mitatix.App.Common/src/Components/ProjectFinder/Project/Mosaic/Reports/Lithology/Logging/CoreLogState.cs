/*
 * Holds the state of lithology core logging: each CoreLogState is one named log made of
 * BoundaryLog intervals, and CoreLoggingState maps borehole ids to their logs. A boundary's start
 * depth is normally taken from the previous boundary's end, so boundaries must be chained through
 * Previous. LinkLogsFor and CopyLog build that chain after sorting by EndDepth. Setting Previous
 * also updates the neighbour's Next, which gives a doubly linked list that is left out of JSON.
 * FindLogAfter and FindLogBefore search a log's boundaries by depth, and use the selected log
 * instead of the stored one when their ids match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Lithology.Logging
{
    public class CoreLogState
    {
        /// <summary>
        /// Starts as an empty list so the enumerating methods work before any value is assigned.
        /// They do not check for null.
        /// </summary>
        private IEnumerable<BoundaryLog> _boundaryLogs = new List<BoundaryLog>();

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Published { get; set; }

        public string DisplayName => Name;

        public IEnumerable<BoundaryLog> BoundaryLogs
        {
            get => _boundaryLogs;
            set => _boundaryLogs = value;
        }
        public DateTime? DateModified { get; set; }
        public string TypeKey { get; set; }
        public string Status { get; set; }

        [JsonIgnore] public DateTime? LastUpdated { get; set; }


        /// <summary>
        /// Per-box timestamps keyed by box id, read through LastModifiedBoxDate. The dictionary is
        /// private and not serialized.
        /// </summary>
        [JsonIgnore] private IDictionary<string, DateTime> BoxLastUpdated { get; set; } = new Dictionary<string, DateTime>();


        /// <summary>
        /// Returns null for a null id or an unknown box instead of letting the dictionary indexer
        /// throw.
        /// </summary>
        public DateTime? LastModifiedBoxDate(string boxId)
        {
            if (boxId is null)
            {
                return null;
            }

            if (!BoxLastUpdated.ContainsKey(boxId))
            {
                return null;
            }

            return BoxLastUpdated[boxId];
        }

        /// <summary>
        /// Filters lazily by exact, case-sensitive box id, so the result reflects BoundaryLogs at
        /// enumeration time. The null guard keeps a null id from matching boundaries whose BoxId is
        /// also null.
        /// </summary>
        public IEnumerable<BoundaryLog> BoundaryLogsForBox(string boxId)
        {
            if (boxId is null)
            {
                return Enumerable.Empty<BoundaryLog>();
            }

            return BoundaryLogs.Where(x => x.BoxId == boxId);
        }

        public static string GetKeyMatch(string boreholeId, CoreLogState individualLog)
        {
            return GetKeyMatch(boreholeId, individualLog.Name, individualLog.Status, individualLog.TypeKey);
        }

        /// <summary>
        /// Concatenates the borehole id, the name lower-cased with the invariant culture, and the
        /// status, with no separator. For example "B1", "Sand" and "final" give "B1sandfinal", and
        /// a null status adds nothing. The name must not be null.
        /// </summary>
        public static string GetKeyMatch(string boreholeId, string name, string status = null,
            string typeKey = "lithology")
        {
            return boreholeId + name.ToLowerInvariant() + status;
        }
    }

    public class BoundaryLog
    {
        private BoundaryLog _previous;

        public string Id { get; set; }
        public double StartX { get; set; }
        public double StartY { get; set; }
        public double EndX { get; set; }
        public double EndY { get; set; }
        /// <summary>
        /// Used as the start depth only when there is no previous boundary or that boundary has no
        /// end depth.
        /// </summary>
        public double? ManualStartDepth { get; set; }
        public double? EndDepth { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public CoreLogItemDTO RockType { get; set; }
        public string BoxId { get; set; }

        /// <summary>
        /// Assigned by the following boundary's Previous setter. Setting Next directly does not
        /// update that boundary's Previous.
        /// </summary>
        [JsonIgnore] public BoundaryLog Next { get; set; }

        [JsonIgnore]
        public BoundaryLog Previous
        {
            get => _previous;
            set
            {
                // Setting the same neighbour again does nothing, which avoids clearing and
                // re-setting its Next.
                if (ReferenceEquals(_previous, value))
                {
                    return;
                }

                // The old neighbour is detached only if it still points here, so a neighbour
                // already linked to another boundary is left alone.
                if (_previous != null && ReferenceEquals(_previous.Next, this))
                {
                    _previous.Next = null;
                }

                _previous = value;
                // The new neighbour's Next is overwritten with this boundary, replacing whatever
                // it held before.
                if (_previous != null)
                {
                    _previous.Next = this;
                }
            }
        }

        /// <summary>
        /// A previous boundary with EndDepth 12.5 gives a start of 12.5 whatever ManualStartDepth
        /// holds. With no previous boundary, or one whose EndDepth is null, ManualStartDepth is
        /// used.
        /// </summary>
        [JsonIgnore] public double? StartDepth => Previous?.EndDepth ?? ManualStartDepth;

        [JsonIgnore]
        public string DepthString
        {
            // Depths are shown with at most two decimals: start 1.234 and end 5 give "1.23 - 5".
            // An unknown start gives "Start - 5", and a missing end gives "N/A" even when the
            // start is known.
            get
            {
                if (EndDepth != null)
                {
                    if (StartDepth != null)
                    {
                        return $"{StartDepth:0.##} - {EndDepth:0.##}";
                    }

                    return $"Start - {EndDepth:0.##}";
                }

                return "N/A";
            }
        }
    }

    public class CoreLoggingState
    {
        private static CoreLogState _originalCopy;
        public double LogOpacity { get; set; } = 0.5;

        [JsonIgnore] public CoreLogState SelectedCoreLog { get; private set; }

        [JsonIgnore] public DateTime? SelectedLogChanged { get; private set; }
        [JsonIgnore] public string Error { get; set; }

        /// <summary>
        /// Logs per borehole id. Every lookup below checks the key first, so a null or unknown id
        /// gives null or an empty result instead of an exception.
        /// </summary>
        public IDictionary<string, IEnumerable<CoreLogState>> BoreholeCoreLogs { get; set; } = new Dictionary<string, IEnumerable<CoreLogState>>();
        public ISet<string> LockedBoreholes { get; set; } = new HashSet<string>();

        [JsonIgnore] public bool IsLogging { get; private set; }

        [JsonIgnore] public bool ShowLog { get; private set; }

        [JsonIgnore] public DateTime? LastUpdated { get; private set; }

        [JsonIgnore] public bool DisplayLegend { get; set; }

        [JsonIgnore] public BoundaryLog HighlightingLog { get; set; }

        public BoundaryLog FindLogAfter(string boreholeId, string coreLogId, double depth)
        {
            if (boreholeId is null)
            {
                return null;
            }

            if (coreLogId is null)
            {
                return null;
            }

            if (!BoreholeCoreLogs.ContainsKey(boreholeId))
            {
                return null;
            }

            CoreLogState coreLog = null;
            // Even when the selected log matches, the borehole key must already exist, because of
            // the check above.
            if (SelectedCoreLog?.Id == coreLogId)
            {
                coreLog = SelectedCoreLog;
            }
            else
            {
                coreLog = BoreholeCoreLogs[boreholeId].FirstOrDefault(x => x.Id == coreLogId);
            }

            if (coreLog == null)
            {
                return null;
            }

            // Returns the first boundary in enumeration order whose EndDepth is strictly greater
            // than depth. A null EndDepth never matches, since a lifted comparison with null is
            // false. With ends 10, 20 and 30 and depth 20, the boundary ending at 30 is returned.
            // This is the nearest boundary only if BoundaryLogs is sorted by EndDepth.
            foreach (var currentLog in coreLog.BoundaryLogs)
            {
                if (currentLog.EndDepth > depth)
                {
                    return currentLog;
                }
            }

            return null;
        }

        public BoundaryLog FindLogBefore(string boreholeId, string coreLogId, double depth)
        {
            if (boreholeId is null)
            {
                return null;
            }

            if (coreLogId is null)
            {
                return null;
            }

            if (!BoreholeCoreLogs.ContainsKey(boreholeId))
            {
                return null;
            }

            CoreLogState coreLog = null;
            if (SelectedCoreLog?.Id == coreLogId)
            {
                coreLog = SelectedCoreLog;
            }
            else
            {
                coreLog = BoreholeCoreLogs[boreholeId].FirstOrDefault(x => x.Id == coreLogId);
            }

            if (coreLog == null)
            {
                return null;
            }

            // Keeps the last boundary passed before the first end deeper than depth. With ends 10,
            // 20 and 30: depth 20 returns the boundary ending at 20, depth 5 returns null, and
            // depth 35 returns the boundary ending at 30.
            BoundaryLog last = null;
            foreach (var currentLog in coreLog.BoundaryLogs)
            {
                if (currentLog.EndDepth > depth)
                {
                    return last;
                }

                last = currentLog;
            }

            return last;
        }

        public void LinkLogsFor(string boreholeId)
        {
            if (boreholeId is null)
            {
                return;
            }

            if (!BoreholeCoreLogs.ContainsKey(boreholeId))
            {
                return;
            }

            foreach (var coreLog in BoreholeCoreLogs[boreholeId])
            {
                BoundaryLog last = null;
                // OrderBy is stable and sorts null end depths first. The first boundary gets a
                // null Previous, which detaches it from any earlier predecessor. The stored
                // sequences keep their own order, because only the links change.
                foreach (var debugLog in coreLog.BoundaryLogs.OrderBy(x => x.EndDepth))
                {
                    debugLog.Previous = last;
                    last = debugLog;
                }
            }
        }

        /// <summary>
        /// When the key exists, the stored sequence itself is returned, not a copy.
        /// </summary>
        public IEnumerable<CoreLogState> GetBoreholeCoreLogs(string boreholeId)
        {
            if (boreholeId is null)
            {
                return Enumerable.Empty<CoreLogState>();
            }

            if (BoreholeCoreLogs.ContainsKey(boreholeId))
            {
                return BoreholeCoreLogs[boreholeId];
            }

            return Enumerable.Empty<CoreLogState>();
        }

        /// <summary>
        /// Builds a detached copy: new boundary objects, sorted by EndDepth and linked only among
        /// themselves, so no Previous or Next points into the source. The copy starts with empty
        /// per-box timestamps.
        /// </summary>
        private static CoreLogState CopyLog(CoreLogState selectedLog)
        {
            var boundaries = new List<BoundaryLog>();
            var result = new CoreLogState
            {
                DateModified = selectedLog.DateModified,
                Id = selectedLog.Id,
                Name = selectedLog.Name,
                Description = selectedLog.Description,
                LastUpdated = selectedLog.LastUpdated,
                Status = selectedLog.Status,
                TypeKey = selectedLog.TypeKey,
                Published = selectedLog.Published,
                BoundaryLogs = boundaries
            };

            BoundaryLog last = null;
            foreach (var boundaryLog in selectedLog.BoundaryLogs.OrderBy(x => x.EndDepth))
            {
                var copy = CopyBoundaryLog(boundaryLog);

                copy.Previous = last;
                last = copy;

                boundaries.Add(copy);
            }

            return result;
        }

        /// <summary>
        /// Copies only the stored fields. Previous and Next stay unset so that the caller can link
        /// the copies.
        /// </summary>
        private static BoundaryLog CopyBoundaryLog(BoundaryLog toCopy)
        {
            return new BoundaryLog
            {
                BoxId = toCopy.BoxId,
                EndDepth = toCopy.EndDepth,
                ManualStartDepth = toCopy.ManualStartDepth,
                Description = toCopy.Description,
                EndX = toCopy.EndX,
                EndY = toCopy.EndY,
                Id = toCopy.Id,
                Name = toCopy.Name,
                StartX = toCopy.StartX,
                StartY = toCopy.StartY,
                RockType = toCopy.RockType
            };
        }
    }
}
