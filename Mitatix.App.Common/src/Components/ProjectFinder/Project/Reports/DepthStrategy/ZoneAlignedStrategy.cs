/*
 * Lines up borehole report holders on a shared datum depth, the top of a chosen zone in each hole,
 * so every hole shows the same depth window measured from its own datum. AlignBoreholes and Reset
 * build one window around the datum that covers every hole's full range and give it to each
 * holder's depth limits and visible range. CascadeDepthChanges and SetHoverDepth carry one hole's
 * visible window or hover point over to the others. Datum results are cached per borehole id until
 * the selected zone changes, and a busy flag makes AlignBoreholes, CascadeDepthChanges and Reset
 * return at once while an update loop runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports.DepthStrategy
{
    public class ZoneAlignedStrategy : IDepthAlignmentStrategy
    {
        /// <summary>
        /// Set around each update loop, so a call to AlignBoreholes, CascadeDepthChanges or Reset
        /// made while holders are being changed, for example one set off by ChangeDepthLimits or
        /// ChangeVisibleDepth, returns without doing anything.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Holds only zone-based results, keyed by BoreholeId; fallback results are rebuilt on
        /// every call, and holders sharing an id share one entry.
        /// </summary>
        private readonly Dictionary<string, BoreholeDatumInfo> _datumInfo = new Dictionary<string, BoreholeDatumInfo>();

        private DatumZone _selectedDatumZone;

        public DatumZone SelectedDatumZone
        {
            get => _selectedDatumZone;
            set
            {
                _selectedDatumZone = value;
                // Cached datums belong to the previous zone, so they are dropped on every
                // assignment, including the guesses made in the public methods.
                _datumInfo.Clear();
            }
        }

        public void AlignBoreholes(ObservableCollection<BoreholeReportHolder> items)
        {
            if (_isBusy)
            {
                return;
            }

            // guess zone to use if not set
            if (SelectedDatumZone == null)
            {
                var zones = items.FirstOrDefault()?.ZoneReportViewModel?.Zones;
                if (zones != null && zones.Count > 2)
                {
                    // With no zone chosen, the third zone title of the first holder is used;
                    // Number is not set here, while CascadeDepthChanges sets it to 1.
                    SelectedDatumZone = new DatumZone { Title = zones[2].Title };
                }
            }

            // find affecting zones for each borehole
            var datumInfo = items
                .Select(x => GetDatumInfoForBorehole(x))
                .Where(x => x != null)
                .ToList();

            if (!datumInfo.Any())
            {
                return;
            }

            // take the maximum of distances from the datum depth to the hull of each borehole
            // (plus the start depth offset if necessary).
            var commonOffset = datumInfo.Min(x => x.DepthBeforeDatum);

            // Example: hole A runs 0 to 50 with its datum at 10 (before -10, after 40); hole B
            // runs 5 to 30 with its datum at 20 (before -15, after 10). The common offset is -15
            // and the thickness 40 + 15 = 55, so A gets limits -5 to 50 and B gets 5 to 60.
            var zoneThickness = datumInfo.Max(x => x.DepthAfterDatum) - commonOffset;

            // Only reached when no hole extends below the window's start, for instance when every
            // hole has zero length.
            if (zoneThickness <= 0)
            {
                return;
            }

            if (items.Any(x => x.HasData))
            {
                var first = items.FirstOrDefault(x => x.HasData);
                if (first == null)
                {
                    return;
                }

                var firstDatum = GetDatumInfoForBorehole(first);
                // The first holder with data keeps its visible window; its offset from its datum
                // and its length are copied to every hole. Example: visible 12 to 32 with datum 10
                // gives offset 2 and length 20, so a hole with datum 20 shows 22 to 42.
                var beforeOffset = first.VisibleStartDepth - firstDatum.DatumDepth;
                var visibleLength = first.VisibleEndDepth - first.VisibleStartDepth;

                _isBusy = true;

                // Scale to within desired start depth and length
                foreach (var borehole in items)
                {
                    var datum = GetDatumInfoForBorehole(borehole);

                    var newBeforeOffset = datum.DatumDepth + commonOffset;
                    var newAfterOffset = newBeforeOffset + zoneThickness;

                    borehole.ChangeDepthLimits(newBeforeOffset, newAfterOffset);

                    var start = datum.DatumDepth + beforeOffset;
                    var end = start + visibleLength;

                    borehole.ChangeVisibleDepth(start, end);
                    borehole.DatumDepth = datum.DatumDepth;
                }

                _isBusy = false;

                return;
            }

            // No holder has data, so each visible range is set to its full new limits.
            _isBusy = true;

            // Scale to within desired start depth and length
            foreach (var borehole in items)
            {
                var datum = GetDatumInfoForBorehole(borehole);

                var newBeforeOffset = datum.DatumDepth + commonOffset;
                var newAfterOffset = newBeforeOffset + zoneThickness;

                borehole.ChangeDepthLimits(newBeforeOffset, newAfterOffset);
                borehole.ChangeVisibleDepth(newBeforeOffset, newAfterOffset);
                borehole.DatumDepth = datum.DatumDepth;
            }

            _isBusy = false;
        }

        private BoreholeDatumInfo GetDatumInfoForBorehole(BoreholeReportHolder holder)
        {
            if (SelectedDatumZone == null)
            {
                // Without a selected zone each hole's datum is its own start depth, which aligns
                // the holes by their tops.
                return new BoreholeDatumInfo
                {
                    DatumDepth = holder.StartDepth,
                    DepthAfterDatum = holder.EndDepth - holder.StartDepth,
                    DepthBeforeDatum = 0
                };
            }

            if (_datumInfo.ContainsKey(holder.BoreholeId))
            {
                return _datumInfo[holder.BoreholeId];
            }

            if (holder.ZoneReportViewModel?.Zones?.Any() ?? false)
            {
                var clusterZones = holder.ZoneReportViewModel.Zones.Where(x => x.Title == SelectedDatumZone.Title);
                // Number picks the n-th zone with the selected title, counting from 1, and falls
                // back to the last match when there are fewer. Example: two matches with Number 3
                // gives the second match; Number 1 gives the first. A Number of 0 or below also
                // gives the first match, since Skip then skips nothing.
                var zoneToUse = clusterZones.Count() < SelectedDatumZone.Number ? 
                    clusterZones.LastOrDefault() : 
                    clusterZones.Skip(SelectedDatumZone.Number - 1).FirstOrDefault();
                
                if (zoneToUse != null)
                {
                    // DepthBeforeDatum is negative when the hole starts above the zone top, and
                    // DepthAfterDatum is the length from the zone top to the hole's end.
                    var info = new BoreholeDatumInfo
                    {
                        DatumDepth = zoneToUse.From,
                        DepthAfterDatum = holder.EndDepth - zoneToUse.From,
                        DepthBeforeDatum = holder.StartDepth - zoneToUse.From
                    };
                    _datumInfo[holder.BoreholeId] = info;
                    return info;
                }
            }

            // Holes with no zones or no matching zone fall back to their start depth as the datum.
            return new BoreholeDatumInfo { DatumDepth = holder.StartDepth, DepthAfterDatum = holder.EndDepth - holder.StartDepth, DepthBeforeDatum = 0 };
        }

        public void CascadeDepthChanges(BoreholeReportHolder changed, IEnumerable<BoreholeReportHolder> all)
        {
            if (_isBusy)
            {
                return;
            }

            // guess zone to use if not set
            if (SelectedDatumZone == null)
            {
                var zones = all.FirstOrDefault()?.ZoneReportViewModel?.Zones;
                if (zones != null && zones.Count > 2)
                {
                    SelectedDatumZone = new DatumZone { Title = zones[2].Title, Number = 1 };
                }
            }

            var info = GetDatumInfoForBorehole(changed);

            // Only the visible range moves here; depth limits stay as set by AlignBoreholes or
            // Reset. The changed hole is in the loop too and gets its own window back.
            var beforeOffset = changed.VisibleStartDepth - info.DatumDepth;
            var visibleLength = changed.VisibleEndDepth - changed.VisibleStartDepth;

            _isBusy = true;

            // Scale to within desired start depth and length
            foreach (var borehole in all)
            {
                var datum = GetDatumInfoForBorehole(borehole);

                var start = datum.DatumDepth + beforeOffset;
                var end = start + visibleLength;

                borehole.ChangeVisibleDepth(start, end);
                borehole.DatumDepth = datum.DatumDepth;
            }

            _isBusy = false;
        }

        public void Reset(IEnumerable<BoreholeReportHolder> items)
        {
            if (_isBusy)
            {
                return;
            }

            // guess zone to use if not set
            if (SelectedDatumZone == null)
            {
                var zones = items.FirstOrDefault()?.ZoneReportViewModel?.Zones;
                if (zones != null && zones.Count > 2)
                {
                    SelectedDatumZone = new DatumZone { Title = zones[2].Title };
                }
            }

            // find affecting zones for each borehole
            var datumInfo = items
                .Select(x =>
                {
                    var info = GetDatumInfoForBorehole(x);

                    return info;
                })
                .Where(x => x != null).ToList();

            if (!datumInfo.Any())
            {
                return;
            }

            // take the maximum of distances from the datum depth to the hull of each borehole
            // (plus the start depth offset if necessary).
            var commonOffset = datumInfo.Min(x => x.DepthBeforeDatum);

            var zoneThickness = datumInfo.Max(x => x.DepthAfterDatum) - commonOffset;

            if (zoneThickness <= 0)
            {
                return;
            }

            // Unlike AlignBoreholes, any visible window is discarded and every hole is shown over
            // its full common range.
            _isBusy = true;

            // Scale to within desired start depth and length
            foreach (var borehole in items)
            {
                var datum = GetDatumInfoForBorehole(borehole);

                var newBeforeOffset = datum.DatumDepth + commonOffset;
                var newAfterOffset = newBeforeOffset + zoneThickness;

                borehole.ChangeDepthLimits(newBeforeOffset, newAfterOffset);
                borehole.ChangeVisibleDepth(newBeforeOffset, newAfterOffset);
                borehole.DatumDepth = datum.DatumDepth;
            }

            _isBusy = false;
        }

        public void SetHoverDepth(string boreholeId, double hoverDepth, IEnumerable<BoreholeReportHolder> items)
        {
            // The hovered hole's offset from its datum is carried to each hole, measured from its
            // own datum.
            var hovered = items.FirstOrDefault(x => x.BoreholeId == boreholeId);
            foreach (var borehole in items)
            {
                // The hover depth is read in the hovered hole's depths. Example: hovered datum 10
                // and hover depth 15 give a hole with datum 20 a hover depth of 25. An unknown id
                // passes the raw depth to every hole.
                borehole.SetHoverDepth(hovered == null ? hoverDepth : GetDatumInfoForBorehole(borehole).DatumDepth + hoverDepth - GetDatumInfoForBorehole(hovered).DatumDepth);
            }
        }
    }
}
