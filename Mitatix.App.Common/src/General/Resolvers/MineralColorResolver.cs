/*
 * Keeps case-insensitive lookups from title and short code to mineral colours and to visible core
 * log items, filled from state getters supplied at construction. UpdateMinerals and
 * UpdateCoreLogItems compare each source's LastUpdated stamp with the last one seen and rebuild
 * the matching dictionaries only when it differs, so callers can call them freely before
 * resolving. ResolveColor and ResolveCoreLogItem try the title dictionary first and then the short
 * code dictionary, returning null on a miss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Components.Lithology;
using Mitatix.App.Common.Components.Minerals;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace Mitatix.App.Common.General.Resolvers
{
    public class MineralColorResolver : IMineralColorResolver
    {
        private Func<MineralLookupState> getMineralState;
        private Func<UpdateObject<List<ProjectMineralGroup>>> getProjectMineral;
        /// <summary>
        /// Start as null, so an update rebuilds only once a source reports a non-null stamp; a
        /// source whose stamp stays null leaves the lookups empty.
        /// </summary>
        private DateTime? mineralStateLastUpdated, projectMineralsLastUpdated;

        /// <summary>
        /// A title key maps to the last entry added with that title, so the order of the
        /// AddToLookup calls decides which entry wins.
        /// </summary>
        private readonly Dictionary<string, IMineralColour> _titleLookupDict = new Dictionary<string, IMineralColour>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, IMineralColour> _shortCodeLookupDict = new Dictionary<string, IMineralColour>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ICoreLogItem> _coreLogTitleLookupDict = new Dictionary<string, ICoreLogItem>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ICoreLogItem> _coreLogShortCodeLookupDict = new Dictionary<string, ICoreLogItem>(StringComparer.OrdinalIgnoreCase);
        private IEnumerable<IMineralColour> _originalMinerals => getMineralState().Minerals;
        private IEnumerable<IMineralColour> _mineralGroups => getMineralState().MineralGroups;
        private IEnumerable<IMineralColour> _projectMinerals => getProjectMineral().Object;
        private Func<CoreLogEntity> getCoreLogEntity;
        private DateTime? coreLogEntityLastUpdated;

        public MineralColorResolver(string projectId, string clientId, Func<MineralLookupState> mineralState, Func<UpdateObject<List<ProjectMineralGroup>>> projectMineral, Func<CoreLogEntity> coreLogEntity)
        {
            ProjectId = projectId;
            ClientId = clientId;
            this.getMineralState = mineralState;
            this.getProjectMineral = projectMineral;
            this.getCoreLogEntity = coreLogEntity;
            // Builds the lookups at once so the resolve methods work right after construction,
            // given the sources carry a LastUpdated value.
            UpdateMinerals();
            UpdateCoreLogItems();
        }

        public string ProjectId { get; }
        public string ClientId { get; }

        public void UpdateMinerals()
        {
            var mineralState = getMineralState();
            var projectMineralGroups = getProjectMineral();

            // A change in either source rebuilds from all three mineral collections, since the
            // dictionaries are cleared and refilled as a whole.
            if (mineralStateLastUpdated != mineralState.LastUpdated || projectMineralGroups.LastUpdated != projectMineralsLastUpdated)
            {
                mineralStateLastUpdated = mineralState.LastUpdated;
                projectMineralsLastUpdated = projectMineralGroups.LastUpdated;
                UpdateMinerals(mineralState.Minerals, mineralState.MineralGroups, projectMineralGroups.Object);
            }
        }
        private void UpdateMinerals(IEnumerable<IMineralColour> globalMinerals, IEnumerable<IMineralColour> mineralGroups, IEnumerable<IMineralColour> projectMinerals)
        {
            // Clearing first drops entries removed from the sources since the previous build.
            _titleLookupDict.Clear();
            _shortCodeLookupDict.Clear();

            // Order sets precedence: global minerals, then mineral groups, then project minerals,
            // so a project mineral overwrites an earlier entry with the same title or short code.
            foreach (var mineral in globalMinerals)
            {
                AddToLookup(mineral);
            }

            foreach (var mineral in mineralGroups)
            {
                AddToLookup(mineral);
            }

            foreach (var mineral in projectMinerals)
            {
                AddToLookup(mineral);
            }
        }

        private void AddToLookup(IMineralColour mineral)
        {
            // Title must be non-null; ToLowerInvariant on a null title throws.
            _titleLookupDict[mineral.Title.ToLowerInvariant()] = mineral;

            // Null or empty short codes are never indexed, so an empty input cannot resolve
            // through the short code table.
            if (!string.IsNullOrEmpty(mineral.ShortCode))
            {
                _shortCodeLookupDict[mineral.ShortCode.ToLowerInvariant()] = mineral;
            }
        }

        public IMineralColour ResolveColor(string nameOrCode)
        {
            // looks by name then short code instead of checking for empty short codes first.
            // this is because clusters created after old short codes got wiped out 
            // can have their short code be '' and then resolve to the first mineral encountered from the empty
            // string before it tries resolving the actual title.
            if (_titleLookupDict.TryGetValue(nameOrCode.ToLowerInvariant(), out IMineralColour mineral))
            {
                return mineral;
            }

            // Reached only when no title matches, e.g. an input equal to some mineral's short code
            // in any casing.
            if (_shortCodeLookupDict.TryGetValue(nameOrCode.ToLowerInvariant(), out mineral))
            {
                return mineral;
            }

            // Unknown names give null, while a null nameOrCode throws before any lookup.
            return null;
        }

        public void UpdateCoreLogItems()
        {
            var coreLogEntity = getCoreLogEntity();
            // Same timestamp gate as UpdateMinerals, applied to the core log entity.
            if (coreLogEntityLastUpdated != coreLogEntity.LastUpdated)
            {
                coreLogEntityLastUpdated = coreLogEntity.LastUpdated;
                // Only the core log types for this resolver's ClientId are indexed.
                UpdateCoreLogItems(coreLogEntity.GetTypesFor(this.ClientId));
            }
        }
        private void UpdateCoreLogItems(IEnumerable<CoreLogTypeState> coreLogTypes)
        {
            _coreLogTitleLookupDict.Clear();
            _coreLogShortCodeLookupDict.Clear();

            foreach (var coreLogType in coreLogTypes)
            {
                // Hidden items are left out, so they resolve to null.
                foreach (var entry in coreLogType.Items.Where(x => x.Visible))
                {
                    AddToCoreLogLookup(entry);
                }
            }
        }

        private void AddToCoreLogLookup(ICoreLogItem item)
        {
            _coreLogTitleLookupDict[item.Title.ToLowerInvariant()] = item;

            if (!string.IsNullOrEmpty(item.ShortCode))
            {
                _coreLogShortCodeLookupDict[item.ShortCode.ToLowerInvariant()] = item;
            }
        }

        public ICoreLogItem ResolveCoreLogItem(string nameOrCode)
        {
            if (_coreLogTitleLookupDict.TryGetValue(nameOrCode.ToLowerInvariant(), out ICoreLogItem item))
            {
                return item;
            }

            if (_coreLogShortCodeLookupDict.TryGetValue(nameOrCode.ToLowerInvariant(), out item))
            {
                return item;
            }

            return null;
        }

        public List<IMineralColour> GetMinerals()
        {
            // Built from the title table, so an entry shadowed by a later one with the same title
            // is absent here even if its short code still resolves.
            return _titleLookupDict.Values.ToList();
        }

        public List<ICoreLogItem> GetCoreLogItems()
        {
            // Returns a new list each call, so changing it does not touch the cached lookups.
            return _coreLogTitleLookupDict.Values.ToList();
        }
    }
}
