/*
 * Builds a boundary report from one annotation group's instances on the borehole currently open in
 * navigation, then shows the result as an imported report. Execute finds the group definition and
 * uses instances already cached in annotation state when there are any. Otherwise it dispatches a
 * fetch and continues from that fetch's callback. Both paths meet in CreateBoundaryReport. It
 * reuses a report collection whose display name matches case-insensitively or creates a new one,
 * then dispatches report creation and handles the case where exactly one report comes back.
 */
using MvvmCross.Platform;
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Redux.Middleware;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class CreateBoundaryReportFromAnnogationCollectionAction : AsyncAction<AppState>
	{
		public const string Type = nameof(CreateBoundaryReportFromAnnogationCollectionAction);
        /// <summary>
        /// Id of the annotation group definition to turn into boundaries.
        /// </summary>
        private readonly string _annotationCollectionId;
        /// <summary>
        /// Used both to look up or name the report collection and in the workspace message.
        /// </summary>
        private readonly string _name;

		public CreateBoundaryReportFromAnnogationCollectionAction (string annotationCollectionId, string name)
			: base ( nameof(CreateBoundaryReportFromAnnogationCollectionAction) )
		{
            _annotationCollectionId = annotationCollectionId;
            _name = name;
		}

        public override async System.Threading.Tasks.Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // State is read once, so changes made while the fetch is running are not seen here.
            var appState = getState();

            var projectId = appState.NavigationState.ProjectId;
            var boreholeId = appState.NavigationState.BoreholeId;

            var projectState = appState.GetProject(projectId);

            if (projectState == null)
            {
                // An unknown project ends the action without dispatching anything.
                return;
            }

            var annotationProjectState = appState.AnnotationState.ProjectAnnotationStates[projectId];

            var annotationGroup = annotationProjectState
                .AnnotationGroupDefinitions
                .FirstOrDefault(x => x._id == _annotationCollectionId);

            // The same happens when the project has no group definition with this id.
            if (annotationGroup == null)
            {
                return;
            }

            // The cached path needs both the borehole's annotation state and this group's instance
            // state. When both exist, no fetch is made.
            if (annotationProjectState.BoreholeAnnotationStates.ContainsKey(boreholeId)) {
                var boreholeState = annotationProjectState.BoreholeAnnotationStates[boreholeId];
                if (boreholeState.AnnotationGroupInstanceStates.ContainsKey(this._annotationCollectionId))
                {
                    var annotationCollection = boreholeState.AnnotationGroupInstanceStates[this._annotationCollectionId];
                    this.CreateBoundaryReport(dispatch, projectState, boreholeId, annotationCollection.Instance.Annotations, annotationGroup);
                    return;
                }
            }

            dispatch(new FetchAnnotationInstancesForGroupAction(
                new AnnotationGroupInstanceRequest(){
                    ProjectId = projectId,
                    AnnotationGroupId = this._annotationCollectionId,
                    BoreholeId = boreholeId
                },
                (annotationCollection, exception) =>
                {
                    if (annotationCollection != null)
                    {
                        this.CreateBoundaryReport(dispatch, projectState, boreholeId, annotationCollection.Annotations, annotationGroup);
                        return;
                    }
                }
            ));
        }

        private void CreateBoundaryReport(Action<Message> dispatch, ProjectState project, string boreholeId, IEnumerable<AnnotationInstance> annotationInstances, AnnotationGroupDefinition annotationGroup)
        {
            var context = new AnnotationToBoundaryReportContext() {
                BoreholeId = boreholeId,
                AnnotationInstances = annotationInstances,
                AnnotationGroupDefinition = annotationGroup
            };

            var existignExternalReportCollections = new List<ExternalReportCollection>();
            foreach (var externalReportCollection in project.ExternalReportCollections)
            {
                existignExternalReportCollections.Add(externalReportCollection);
            }
            // Names are compared ignoring case, so a requested name of "boundaries" reuses an
            // existing collection called "Boundaries" instead of creating a second one.
            var existingReportCollection = existignExternalReportCollections.FirstOrDefault(x => x.DisplayName.Equals(this._name, StringComparison.OrdinalIgnoreCase));

            if (existingReportCollection != null)
            {
                context.ExternalReportCollection = existingReportCollection;
            }
            else {
                // A new collection gets a fresh Guid id and the Boundary report type. It is only
                // attached to the context here and is not added to the project state.
                context.ExternalReportCollection = new ExternalReportCollection()
                {
                    ProjectId = project._id,
                    _id = Guid.NewGuid().ToString(),
                    DisplayName = _name,
                    ReportType = IXTADOR.Shared.Services.Report.ReportType.Boundary
                };
            }

            // These services are resolved before the dispatch so that the completion callback can
            // use them.
            var fileStore = Mvx.Resolve<MvvmCross.Plugins.File.IMvxFileStore>();
            var vmFactory = Mvx.Resolve<IReportViewModelFactory>();
            var threadDispatcher = Mvx.Resolve<MvvmCross.Platform.Core.IMvxMainThreadDispatcher>();

            dispatch(new CreateNewBoundaryReportAction(context, fileStore, null, (results, ex) => {
                    // Only an error-free result with exactly one report goes on. Zero or several
                    // results are dropped without any message.
                    if (ex == null && results.Count() == 1) {
                        var reportViewModel = vmFactory.GetViewModelForReport(null, results.First(), null, null);
                        reportViewModel.IsImportedReport = true;
                        dispatch(new Components.ProjectFinder.Project.Workspace.Messages.AddImportedReportToWorkspaceMessage(project._id, this._name));
                        // Adding the view model to the current borehole items container is moved
                        // onto the main thread.
                        threadDispatcher.RequestMainThreadAction(() => {
                            BoreholeItemsContainerViewModel.GetCurrent().AddItem(reportViewModel);
                        }, true);
                    }
                }));
        }
	}
}
