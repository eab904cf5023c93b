/*
 * Keeps annotation mode in line with navigation, workspace and view changes by dispatching
 * follow-up messages around the reducers. Before next, a change of project, borehole or annotation
 * feature status stops any active annotation using the current navigation ids. After next it
 * reacts to the updated state. Removing the last view of the active group stops annotating, and a
 * newly created group starts annotating. A start shows the group as both cross report and boundary
 * layer, a workspace switch stops annotating, and each stop is followed by an unlock request for
 * that group instance.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation
{
    public class ProjectAnnotationMiddleware : IMiddleware<AppState>
    {
        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            switch (message.MessageType)
            {
                case nameof(AnnotationFeatureStatusChange):
                case nameof(SelectProject):
                case nameof(UnselectProject):
                case nameof(UnselectBoreholeMessage):
                case nameof(SelectBoreholeMessage):
                    // Runs before next, so the ids come from the project and borehole being left,
                    // not the ones being selected; UnselectProject is handled here although
                    // AnnotationState.Reduce has no case for it.
                    if (store.State.AnnotationState.CurrentlyAnnotating != null)
                    {
                        store.Dispatch(new StopAnnotatingMessage(
                            store.State.NavigationState.ProjectId,
                            store.State.NavigationState.BoreholeId,
                            store.State.AnnotationState.CurrentlyAnnotating._id
                        ));
                    }
                    break;
            }

            // Everything below sees the state after the reducers have handled the message.
            next(message);

            switch (message.MessageType)
            {
                case nameof(RemoveBoundaryLayerMessage):
                    {
                        var removeBoundaryLayerMessage = message.To<RemoveBoundaryLayerMessage>();
                        var projectState = AppStateSelectors.GetProject(store.State, removeBoundaryLayerMessage.ProjectId);
                        if (projectState == null) break;

                        var workspace = projectState.SelectedWorkspace;
                        var navigationState = store.State.NavigationState;
                        // Only removing a view of the group currently being annotated matters;
                        // other removals pass straight through.
                        if (!(store.State.AnnotationState.CurrentlyAnnotating?._id == removeBoundaryLayerMessage.UniqueId)) break;

                        // Annotation continues while the group is still shown in either view. For
                        // example, with g1 shown as both boundary layer and cross report, removing
                        // the layer leaves the cross report on g1 and nothing is dispatched.
                        // Removing the cross report afterwards finds neither view and dispatches
                        // the stop.
                        var isBoundaryLayer = workspace?.BoundaryLayerConfig?.ProviderId == removeBoundaryLayerMessage.UniqueId;
                        // The negated inequality gives the same result as an equality check,
                        // including when the workspace or its cross report is null.
                        var isCrossReport = !(workspace?.CrossReport?.ProviderId != removeBoundaryLayerMessage.UniqueId);
                        if (isBoundaryLayer || isCrossReport) { break; }

                        store.Dispatch(new StopAnnotatingMessage(removeBoundaryLayerMessage.ProjectId, navigationState.BoreholeId, removeBoundaryLayerMessage.UniqueId));
                    }
                    break;
                case nameof(RemoveCrossReportMessage):
                    {
                        var removeCrossReportMessage = message.To<RemoveCrossReportMessage>();
                        // This message carries a borehole id rather than a project id, so the
                        // project is found through the borehole; Item1 of the result is the
                        // project id.
                        var projectAndBoreholeState = AppStateSelectors.GetProjectIdAndBoreholeState(store.State, removeCrossReportMessage.BoreholeId);
                        if (projectAndBoreholeState == null) break;

                        var projectId = projectAndBoreholeState.Item1;
                        var projectState = AppStateSelectors.GetProject(store.State, projectId);
                        if (projectState == null) break;

                        var workspace = projectState.SelectedWorkspace;
                        if (!(store.State.AnnotationState.CurrentlyAnnotating?._id == removeCrossReportMessage.UniqueId)) break;

                        var isBoundaryLayer = workspace?.BoundaryLayerConfig?.ProviderId == removeCrossReportMessage.UniqueId;
                        var isCrossReport = !(workspace?.CrossReport?.ProviderId != removeCrossReportMessage.UniqueId);
                        if (isBoundaryLayer || isCrossReport) { break; }

                        store.Dispatch(new StopAnnotatingMessage(projectId, removeCrossReportMessage.BoreholeId, removeCrossReportMessage.UniqueId));
                    }
                    break;
                case nameof(SaveAnnotationGroupDefinitionSucceeded):
                    {
                        var saveAnnotationGroupDefinitionSucceeded = message.To<SaveAnnotationGroupDefinitionSucceeded>();
                        // Only a newly created group starts annotation, and only while a borehole
                        // is open; updates to existing groups do nothing here.
                        if (!(store.State.NavigationState.BoreholeId != null && saveAnnotationGroupDefinitionSucceeded.WasCreated)) break;

                        store.Dispatch(
                            new StartAnnotatingWithGroupMessage(
                                saveAnnotationGroupDefinitionSucceeded.AnnotationGroupDefinition,
                                store.State.NavigationState.BoreholeId
                            )
                        );
                    }
                    break;
                case nameof(StartAnnotatingWithGroupMessage):
                    // By now AnnotationState.Reduce has handled the start; the dispatches below
                    // put the group on screen.
                    var annotationGroup = message.To<StartAnnotatingWithGroupMessage>();
                    {
                        var projectState = AppStateSelectors.GetProject(store.State, annotationGroup.ProjectId);
                        if (projectState == null) break;

                        var workspace = projectState.SelectedWorkspace;
                        // Each view is shown only if it isn't already showing this group, so
                        // starting again on the same group dispatches nothing. Both views use the
                        // AnnotationZones provider keyed by the group id, and the boundary layer
                        // is drawn at half opacity.
                        if (workspace.CrossReport?.ProviderId != annotationGroup.Group._id)
                        {
                            store.Dispatch(new ShowCrossReportMessage(annotationGroup.ProjectId, new BoundaryViewConfig()
                            {
                                Title = annotationGroup.Group.Name,
                                ProviderId = annotationGroup.Group._id,
                                ProviderType = BoundaryDataProviders.AnnotationZones
                            }));
                        }

                        if (workspace.BoundaryLayerConfig?.ProviderId != annotationGroup.Group._id)
                        {
                            store.Dispatch(new ShowBoundaryLayerMessage(annotationGroup.ProjectId, new BoundaryViewConfig()
                            {
                                Opacity = 0.5f,
                                Title = annotationGroup.Group.Name,
                                ProviderId = annotationGroup.Group._id,
                                ProviderType = BoundaryDataProviders.AnnotationZones
                            }));
                        }
                    }
                    break;
                case nameof(StopAnnotatingMessage):
                    var stopAnnotatingMessage = message.To<StopAnnotatingMessage>();
                    // Sent after every StopAnnotatingMessage, including ones the reducer ignored
                    // because nothing was active or the group id did not match.
                    store.Dispatch(new UnlockAnnotationGroupInstanceAction(stopAnnotatingMessage.ProjectId, stopAnnotatingMessage.BoreholeId, stopAnnotatingMessage.GroupId));
                    break;
                case nameof(SelectWorkspaceMessage):
                    {
                        // Runs after the new workspace is selected and ends annotation on the
                        // active group, using the navigation's project and borehole ids.
                        var projectState = AppStateSelectors.GetProject(store.State, store.State.NavigationState.ProjectId);
                        if (projectState != null)
                        {
                            if (store.State.AnnotationState.CurrentlyAnnotating != null)
                            {
                                store.Dispatch(new StopAnnotatingMessage(projectState._id, store.State.NavigationState.BoreholeId, store.State.AnnotationState.CurrentlyAnnotating._id));
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns null both when the project has no annotation state and when none of its group
        /// definitions has the given id.
        /// </summary>
        private static AnnotationGroupDefinition GetAnnotationGroup(IStore<AppState> store, string projectId, string collectionId)
        {
            if (!store.State.AnnotationState.ProjectAnnotationStates.ContainsKey(projectId)) return null;
            return store.State.AnnotationState.ProjectAnnotationStates[projectId].AnnotationGroupDefinitions.FirstOrDefault(x => x._id == collectionId);
        }

        /// <summary>
        /// Scans categories and their reports in order and returns a result from the first report
        /// that has any matching file. A match needs the file's SensorId to equal the sensor's
        /// numeric value and its FileTypeId, as text, to equal uniqueId.
        /// </summary>
        private BoreholeReportModel GetReportModel(string uniqueId, Sensor sensor, IEnumerable<ReportCategory> reportCategories)
        {
            foreach (var reportCategory in reportCategories)
            {
                // Looking through available report categories
                foreach (var reportCategoryReport in reportCategory.Reports)
                {
                    // Looking through the currently available report categories for the one that matches
                    var allReports = new List<BoreholeReportModel>();
                    foreach (var interval in reportCategoryReport.Intervals)
                    {
                        allReports.AddRange(interval.ReportFileGroups.Where(x => (x.File?.SensorId == (int)sensor && x.File?.FileTypeId.ToString() == uniqueId)));
                        // Copies each interval's Interval onto all of its report file groups,
                        // matched or not, so the input models are changed. The matched entries are
                        // the same objects and receive it too before they are sorted.
                        foreach (var reportFile in interval.ReportFileGroups)
                        {
                            reportFile.Interval = interval.Interval;
                        }
                    }

                    if (allReports.Count > 0)
                    {
                        // The return inside the loop means only the first ReportSensorName group
                        // is used, and from it the entry with the lowest Interval.
                        foreach (var reportsGroupedBySensor in allReports.GroupBy(x => x.ReportSensorName))
                        {
                            var reportObject = reportsGroupedBySensor.OrderBy(x => x.Interval).FirstOrDefault();
                            return reportObject;
                        }
                    }
                }
            }
            // Null when no report in any category has a matching file.
            return null;
        }

        /// <summary>
        /// Needs no setup; all work happens in Handle.
        /// </summary>
        public void Initialize(IStore<AppState> store)
        {
            return;
        }
    }
}
