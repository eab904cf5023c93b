/*
 * Shows the annotations of one annotation group on one borehole as depth-ordered boundary items,
 * reading them from the Redux store and asking the store to fetch them when they are missing or
 * stale. Refresh is meant to be called repeatedly: each call works out the group and its schema,
 * gets the cached collection (which may dispatch fetches as a side effect), and rebuilds the item
 * lists only when the collection's or the schema's timestamp has moved. Edits never touch the
 * lists directly; BulkUpdate and the dialogs dispatch save and delete actions, and the results
 * appear on a later Refresh. After Disconnect, Refresh, CreateZone, ShowProperties and
 * HoverAtDepth do nothing, while BulkUpdate still dispatches.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.BoundaryData.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.General.Factories;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Components.BoundaryData.Providers
{
    public class AnnotationBoundaryDataProvider : IBoundaryDataProvider
    {
        /// <summary>
        /// Config property key for a version id; when it is set, the provider shows that stored
        /// version instead of the current instance.
        /// </summary>
        public const string Version = "version";

        private readonly IStore<AppState> _store;

        private readonly IMineralColorResolverFactory _mineralColorResolverFactory;

        private readonly List<CrossReportDisplayItem> _displayItems = new List<CrossReportDisplayItem>();

        private readonly List<SchemaDisplayItem> _schemaItems = new List<SchemaDisplayItem>();

        private bool _disconnected;

        /// <summary>
        /// Set when this provider dispatches an instance fetch and cleared in that fetch's
        /// callback, so no second fetch is dispatched while one is pending.
        /// </summary>
        private bool _isFetching;

        /// <summary>
        /// Schema DateModified at the last rebuild; a different value later means the schema was
        /// edited and the items must be restyled.
        /// </summary>
        private DateTime SchemaChangedDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Collection LastUpdated at the last rebuild. It starts at MinValue, so the first loaded
        /// collection always differs, even one whose LastUpdated is null.
        /// </summary>
        private DateTime? CollectionChangedDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Last item sent in a hover message, kept so that hovering inside the same item sends
        /// nothing more.
        /// </summary>
        private CrossReportDisplayItem _lastHoverItem;

        /// <summary>
        /// Throttles requests for the borehole's group list to one every 10 minutes.
        /// </summary>
        private DateTime _lastBoreholeGroupFetch = DateTime.MinValue;

        public AnnotationBoundaryDataProvider(
            IStore<AppState> store,
            BoundaryViewConfig config,
            IMineralColorResolverFactory mineralColorResolverFactory,
            string projectId,
            string boreholeId)
        {
            _store = store;
            _mineralColorResolverFactory = mineralColorResolverFactory;
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Config = config;
            // This is only the initial title; Refresh replaces it with the group's name once the
            // group definition is found.
            Title = Config.Title;
        }

        public bool IsEditing { get; private set; }

        public string ProjectId { get; }

        public string BoreholeId { get; }

        /// <summary>
        /// Set to DateTime.Now whenever the lists are rebuilt or cleared, so consumers can compare
        /// it to spot a change.
        /// </summary>
        public DateTime ChangedDate { get; private set; } = DateTime.MinValue;

        private string VersionId => Config.GetProp<string>(Version);

        private bool LoadSpecificVersion => !string.IsNullOrWhiteSpace(VersionId);

        public string Title { get; private set; }

        private BoundaryViewConfig Config { get; }

        public IEnumerable<CrossReportDisplayItem> Boundaries => _displayItems;

        public IEnumerable<SchemaDisplayItem> SchemaItems => _schemaItems;

        public Exception LoadException { get; private set; }

        public Action<IMvxViewModel> ShowDialogAction { get; set; }

        public bool HasData { get; private set; }

        /// <summary>
        /// Taken from the selected workspace's boundary layer config, with 0.5 when any link in
        /// that chain is missing.
        /// </summary>
        public double Opacity { get; private set; }

        public void CreateZone(double from, double to, Action<bool> createdAction)
        {
            // Needs a dialog host; the dialog is seeded with a new instance from the given depths,
            // and createdAction gets true only when a schema was picked.
            if (_disconnected || ShowDialogAction == null) return;

            var model = new SelectAnnotationSchemaViewModel(_store, _mineralColorResolverFactory);
            model.Init(Config.ProviderId, (schema, item) => createdAction?.Invoke(schema != null), new AnnotationInstance { StartDepth = from, EndDepth = to });
            ShowDialogAction(model);
        }

        public void ShowProperties(CrossReportDisplayItem zone)
        {
            if (_disconnected || ShowDialogAction == null) return;

            var model = new SelectAnnotationSchemaViewModel(_store, _mineralColorResolverFactory);
            // No callback is passed, and a zone whose Source is not an AnnotationInstance opens
            // the dialog with null.
            model.Init(Config.ProviderId, null, zone.Source as AnnotationInstance);
            ShowDialogAction(model);
        }

        private IEnumerable<CrossReportDisplayItem> ConvertToDisplayItems(AnnotationGroupDefinition groupDefinition, AnnotationGroupInstanceState collection)
        {
            // In version mode the annotations come from that version, or null if it is not loaded
            // yet; otherwise they come from the current instance, which may also be null.
            IEnumerable<AnnotationInstance> instances = LoadSpecificVersion ? collection.Versions.ContainsKey(VersionId) ? collection.Versions[VersionId].Annotations : null : collection.Instance?.Annotations;
            instances = instances ?? Enumerable.Empty<AnnotationInstance>();

            return instances.Select(x =>
            {
                // Annotations are matched to their definition by DefinitionId. An unmatched one
                // gets a default colour, no pattern and the title "Undefined".
                var schema = groupDefinition.AnnotationDefinitions.FirstOrDefault(y => y._id == x.DefinitionId);
                var displayItem = new CrossReportDisplayItem(x.StartDepth, x.EndDepth)
                {
                    Source = x,
                    SourceId = x._id,
                    SchemaId = x.DefinitionId,
                    BackgroundColour = schema?.Colour ?? new IXTADOR.Shared.Services.General.Colour.HaveColour(),
                    PatternColour = schema?.PatternColour,
                    Pattern = schema?.Pattern,
                    Title = schema?.Name ?? "Undefined",
                    ShortCode = schema?.ShortCode,
                    Description = x.Description
                };
                return displayItem;
            }).ToList();
        }

        public void Refresh()
        {
            if (_disconnected) return;

            var project = _store.State.GetProject(ProjectId);
            // Without annotate permission the method returns before touching the lists, so they
            // keep whatever they last held.
            if (project?.PermissionSet?.CanAnnotate != true) return;
            // Editing only when annotation mode is on and its current group is this provider's
            // group.
            IsEditing = _store.State.AnnotationState.IsAnnotating && Config?.ProviderId == _store.State.AnnotationState.CurrentlyAnnotating?._id;
            Opacity = project?.SelectedWorkspace?.BoundaryLayerConfig?.Opacity ?? 0.5;

            var groupDefinition = GetLatestGroupDefinition();
            if (groupDefinition == null) return;
            Title = groupDefinition.Name;
            var schemaDefinition = groupDefinition;
            // A group that references another group's schema takes its colours and names from that
            // group; if that group is not loaded, nothing changes this time.
            if (groupDefinition.HasReferenceSchema)
            {
                schemaDefinition = GetLatestSchemaDefinition(groupDefinition.SchemaGroupId);
            }
            if (schemaDefinition == null) return;

            var instances = GetAnnotationCollectionInstance();
            // The lists are cleared and ChangedDate is bumped, but HasData keeps its old value.
            if (instances == null)
            {
                _displayItems.Clear();
                _schemaItems.Clear();
                ChangedDate = DateTime.Now;
                return;
            }

            // A collection timestamp change forces a full rebuild of both lists. The schema date
            // is recorded too, so the next branch does not run again.
            if (instances.LastUpdated != CollectionChangedDate)
            {
                _displayItems.Clear();
                _displayItems.AddRange(ConvertToDisplayItems(schemaDefinition, instances).OrderBy(x => x.From));
                CollectionChangedDate = instances.LastUpdated;
                _schemaItems.Clear();
                _schemaItems.AddRange(schemaDefinition.AnnotationDefinitions.Select(x => new SchemaDisplayItem
                {
                    BackgroundColour = x.Colour,
                    Title = x.Name,
                    Pattern = x.Pattern,
                    PatternColour = x.PatternColour,
                    ShortCode = x.ShortCode,
                    Id = x._id
                }));
                HasData = true;
                ChangedDate = DateTime.Now;
                SchemaChangedDate = schemaDefinition.DateModified;
                return;
            }

            // Reached only when the collection is unchanged; the same rebuild applies new schema
            // colours and names to the existing annotations.
            if (schemaDefinition.DateModified != SchemaChangedDate)
            {
                _displayItems.Clear();
                _displayItems.AddRange(ConvertToDisplayItems(schemaDefinition, instances).OrderBy(x => x.From));
                _schemaItems.Clear();
                _schemaItems.AddRange(schemaDefinition.AnnotationDefinitions.Select(x => new SchemaDisplayItem
                {
                    BackgroundColour = x.Colour,
                    Title = x.Name,
                    Pattern = x.Pattern,
                    PatternColour = x.PatternColour,
                    ShortCode = x.ShortCode,
                    Id = x._id
                }));
                HasData = true;
                ChangedDate = DateTime.Now;
                SchemaChangedDate = schemaDefinition.DateModified;
                return;
            }
        }

        public void Disconnect()
        {
            _disconnected = true;
        }

        /// <summary>
        /// Returns null if the project has no entry in ProjectAnnotationStates yet.
        /// </summary>
        private AnnotationGroupDefinition GetLatestGroupDefinition()
        {
            if (!_store.State.AnnotationState.ProjectAnnotationStates.ContainsKey(ProjectId)) return null;
            return _store.State.AnnotationState.ProjectAnnotationStates[ProjectId].AnnotationGroupDefinitions.FirstOrDefault(x => x._id == Config.ProviderId);
        }

        /// <summary>
        /// Refresh calls this only after GetLatestGroupDefinition has found the project's entry, so
        /// the indexer here has its key.
        /// </summary>
        private AnnotationGroupDefinition GetLatestSchemaDefinition(string schemaGroupId)
        {
            return _store.State.AnnotationState.ProjectAnnotationStates[ProjectId].AnnotationGroupDefinitions.FirstOrDefault(x => x._id == schemaGroupId);
        }

        /// <summary>
        /// Returns the cached state for this borehole and group, or null, and decides whether to
        /// dispatch a fetch. A missing project returns null without any fetch; a missing borehole
        /// or group dispatches a group-list request instead, at most once per 10 minutes.
        /// </summary>
        private AnnotationGroupInstanceState GetAnnotationCollectionInstance()
        {
            AnnotationGroupInstanceState instance = null;
            var fetch = false;
            if (!_store.State.AnnotationState.ProjectAnnotationStates.ContainsKey(ProjectId))
            {
                return null;
            }
            else
            {
                var projectState = _store.State.AnnotationState.ProjectAnnotationStates[ProjectId];
                if (projectState.BoreholeAnnotationStates.ContainsKey(BoreholeId))
                {
                    var boreholeState = projectState.BoreholeAnnotationStates[BoreholeId];
                    if (boreholeState.AnnotationGroupInstanceStates.ContainsKey(Config.ProviderId))
                    {
                        var annotationInstanceState = boreholeState.AnnotationGroupInstanceStates[Config.ProviderId];
                        // Never loaded, so a fetch is needed.
                        if (annotationInstanceState.LastUpdated == null) fetch = true;
                        // A server modification newer than the last load, compared in UTC, forces
                        // a reload; if either side is null, the comparison is false.
                        if (annotationInstanceState.Instance?.DateModified > annotationInstanceState.LastUpdated?.ToUniversalTime()) fetch = true;
                        if (!annotationInstanceState.IsFetching && annotationInstanceState.LastUpdated != null)
                        {
                            // Example: LastUpdated 10:00 and now 10:11 gives 10:10 < 10:11, so the
                            // data is stale and is fetched.
                            if (annotationInstanceState.LastUpdated.Value.AddMinutes(10) < DateTime.Now) fetch = true;
                        }

                        // In version mode the state is returned only once the version is loaded. A
                        // loaded version is still fetched again when it has no refresh date or
                        // that date is over 10 minutes old.
                        if (LoadSpecificVersion)
                        {
                            if (annotationInstanceState.Versions.ContainsKey(VersionId))
                            {
                                instance = annotationInstanceState;
                            }
                            else
                            {
                                fetch = true;
                            }

                            if (!annotationInstanceState.VersionRefreshDates.ContainsKey(VersionId) ||
                                annotationInstanceState.VersionRefreshDates[VersionId].AddMinutes(10) < DateTime.Now)
                            {
                                fetch = true;
                            }
                        }
                        else
                        {
                            // In current mode the state is always returned, even if stale.
                            // Unpublished data is refetched when it was never loaded or is over 10
                            // minutes old.
                            if (!annotationInstanceState.IsFetching &&
                                (annotationInstanceState.LastUnpublishedUpdated ?? DateTime.MinValue)
                                    .AddMinutes(10) < DateTime.Now) fetch = true;

                            instance = annotationInstanceState;
                        }
                    }
                    else if (_lastBoreholeGroupFetch.AddMinutes(10) < DateTime.Now)
                    {
                        // The group is not on this borehole yet; the group list is only requested
                        // when the borehole's own data is over 10 minutes old, but the throttle is
                        // stamped either way.
                        if ((boreholeState.LastUpdated ?? DateTime.MinValue).AddMinutes(10) < DateTime.Now)
                            _store.Dispatch(new FetchAnnotationGroupsForBoreholeAction(ProjectId, BoreholeId));
                        _lastBoreholeGroupFetch = DateTime.Now;
                        fetch = false; // BE carefull of this -- but if we are fetching borehole group we should wait
                    }
                }
                else if (_lastBoreholeGroupFetch.AddMinutes(10) < DateTime.Now)
                {
                    _store.Dispatch(new FetchAnnotationGroupsForBoreholeAction(ProjectId, BoreholeId));
                    _lastBoreholeGroupFetch = DateTime.Now;
                    fetch = false; // BE carefull of this -- but if we are fetching borehole group we should wait
                }
            }

            // The version id is sent even in current mode, where it is null or blank. The callback
            // clears _isFetching whether the fetch succeeded or threw.
            if (fetch && !_isFetching)
            {
                _isFetching = true;
                _store.Dispatch(new FetchAnnotationInstancesForGroupAction(new AnnotationGroupInstanceRequest
                {
                    ProjectId = ProjectId,
                    AnnotationGroupId = Config.ProviderId,
                    BoreholeId = BoreholeId,
                    VersionId = VersionId
                }, (fetchedVersion, exception) =>
                {
                    _isFetching = false;
                }));
            }

            return instance;
        }

        /// <summary>
        /// Deletes go first, then inserts, then updates. Each is dispatched with empty callbacks,
        /// so failures are not observed here, and items whose Source is not an AnnotationInstance
        /// are skipped.
        /// </summary>
        public void BulkUpdate(
            IEnumerable<CrossReportDisplayItem> itemsToInsert,
            IEnumerable<CrossReportDisplayItem> itemsToUpdate,
            IEnumerable<CrossReportDisplayItem> itemsToDelete)
        {
            foreach (var toDelete in itemsToDelete)
            {
                if (toDelete.Source is AnnotationInstance instance)
                {
                    _store.Dispatch(new DeleteAnnotationInstanceAction(instance, deletedInstance =>
                    { },
                    exception =>
                    { }));
                }
            }

            foreach (var toInsert in itemsToInsert)
            {
                if (toInsert.Source is AnnotationInstance source)
                {
                    // Inserts build a new instance from the source via CreateMetadataCopy, using
                    // any pending drag depths (TempFrom/TempTo) and otherwise the committed ones.
                    var instance = source.CreateMetadataCopy();
                    instance.StartDepth = toInsert.TempFrom ?? toInsert.From;
                    instance.EndDepth = toInsert.TempTo ?? toInsert.To;
                    _store.Dispatch(new SaveAnnotationInstanceAction(instance, savedInstance =>
                    { },
                    exception =>
                    { }));
                }
            }

            foreach (var toUpdate in itemsToUpdate)
            {
                if (toUpdate.Source is AnnotationInstance source)
                {
                    // Updates change the source instance in place. Depths change only when a Temp
                    // value is pending, but DefinitionId is always overwritten from the item's
                    // SchemaId.
                    if (toUpdate.TempFrom != null) source.StartDepth = toUpdate.TempFrom.Value;
                    if (toUpdate.TempTo != null) source.EndDepth = toUpdate.TempTo.Value;
                    source.DefinitionId = toUpdate.SchemaId;
                    _store.Dispatch(new SaveAnnotationInstanceAction(source, savedInstance =>
                    { },
                    exception =>
                    { }));
                }
            }
        }

        public void HoverAtDepth(double depth)
        {
            if (_disconnected) return;
            CrossReportDisplayItem item = null;
            if (depth != ServiceConstants.InvalidDepth)
            {
                // The bounds are strict, so a depth exactly on an edge matches nothing. With items
                // 10–20 and 20–30, depth 20 gives null.
                item = Boundaries.FirstOrDefault(x => x.From < depth && x.To > depth);
            }
            // A message is sent only when the hovered item changes, including a change to no item.
            if (item == _lastHoverItem) return;
            _lastHoverItem = item;
            _store.Dispatch(new HoverOverProductItemMessage(Config.UniqueId, item));
        }
    }
}
