/*
 * Loads everything a borehole needs for spectral classification by running six handlers in a fixed
 * order: announce the start, borehole details, the first box's detail, that box's library info,
 * the classification mappings, then success. Each handler reads the current state. It calls next()
 * when its data is already there. Otherwise it dispatches a fetch and returns without calling
 * next(). A handler that finds no borehole or box returns silently, which ends the run with no
 * message. Errors passed to the exception callback become a LoadBoreholeChainFailure message
 * carrying both ids.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.General.Patterns;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Selectors;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.General.Exceptions;
using IXTADOR.Shared.Services.General.Extensions;
using BoxActions = Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.ActionCreator;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Chains
{
    /// <summary>
    /// Async action that stores a project id and a borehole id and hands them to Run as a
    /// LoadBoreholeChainParameters.
    /// </summary>
    class LoadBoreholeChain : AsyncAction<AppState>
    {
        public const string Type = "LoadBoreholeChain";

        private string projectId;

        private string boreholeId;

        public LoadBoreholeChain(string projectId, string boreholeId) : base(Type)
        {
            this.projectId = projectId;
            this.boreholeId = boreholeId;
        }

        public override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            var parameters = new LoadBoreholeChainParameters { ProjectId = this.projectId, BoreholeId = this.boreholeId };
            return Run(parameters, dispatch, getState, cancellationToken);
        }


        /// <summary>
        /// The order of handlers matters, because later handlers read data the earlier ones fetch.
        /// For example, FetchBoxDetailHandler looks the first box up in borehole.Boxes, which the
        /// details step fills in.
        /// </summary>
        public static async Task Run(LoadBoreholeChainParameters request, Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            ChainOfResponsibility<LoadBoreholeChainParameters>.BuildChain(
                new LoadBoreholeChainStartedHandler(),
                new DownloadBoreholeDetailsHandler(),
                new FetchBoxDetailHandler(),
                new FetchAllBoxLibraryInfoForBoxHandler(),
                new FetchClassificationMappingsForBoreholeHandler(),
                new LoadBoreholeChainSuccessHandler()
            ).Start(request, dispatch, getState, exception =>
            {
                LoadBoreholeChainFailure(request, dispatch, exception);
            }, cancellationToken);
        }

        /// <summary>
        /// Sends the failure message with the ids taken from the request, so reducers can match it
        /// to the borehole being loaded.
        /// </summary>
        private static void LoadBoreholeChainFailure(LoadBoreholeChainParameters request, Action<Message> dispatch,
            Exception exception)
        {
            dispatch(new LoadBoreholeChainFailure(request.ProjectId, request.BoreholeId, exception));
        }

        /// <summary>
        /// Sends LoadBoreholeChainStarted only when the borehole's DetailsChainLoader is not
        /// already busy, so a run in progress is not announced twice. It continues with next()
        /// either way.
        /// </summary>
        private class LoadBoreholeChainStartedHandler : ChainOfResponsibility<LoadBoreholeChainParameters>.Handler
        {
            public override void HandleRequest(LoadBoreholeChainParameters request, Action<Message> dispatch,
                Func<AppState> getState, Action<Exception> exceptionHandler,
                CancellationToken cancellationToken, Action next)
            {
                var borehole = getState().GetBorehole(request.ProjectId, request.BoreholeId);
                // An unknown project or borehole stops the whole chain here, without a start or
                // failure message.
                if (borehole == null)
                {
                    return;
                }

                if (!borehole.SpectralClassification.DetailsChainLoader.IsBusy)
                    dispatch(new LoadBoreholeChainStarted(request.ProjectId, request.BoreholeId));
                next();
            }
        }

        private class DownloadBoreholeDetailsHandler : ChainOfResponsibility<LoadBoreholeChainParameters>.Handler
        {
            public override void HandleRequest(LoadBoreholeChainParameters request, Action<Message> dispatch,
                Func<AppState> getState, Action<Exception> exceptionHandler,
                CancellationToken cancellationToken, Action next)
            {
                var borehole = getState().GetBorehole(request.ProjectId, request.BoreholeId);
                if (borehole == null)
                {
                    return;
                }

                // We already got the data. No need to do anything.
                if (borehole.HasData)
                {
                    next();
                    return;
                }

                // The fetch is dispatched and next() is not called. If dispatch throws, the error
                // goes to the exception callback and the chain does not continue either.
                try
                {
                    dispatch(Mosaic.ActionsCreator.LoadBoreholeDetails(request.ProjectId, request.BoreholeId));
                }
                catch (Exception e)
                {
                    exceptionHandler(e);
                }
            }
        }

        private class FetchBoxDetailHandler : ChainOfResponsibility<LoadBoreholeChainParameters>.Handler
        {
            public override void HandleRequest(LoadBoreholeChainParameters request, Action<Message> dispatch,
                Func<AppState> getState, Action<Exception> exceptionHandler,
                CancellationToken cancellationToken, Action next)
            {
                // Download the box
                var state = getState();
                var borehole = state.GetBorehole(request.ProjectId, request.BoreholeId);
                // Only the first box of the borehole is checked. With no box id the chain stops
                // quietly.
                var firstBoxId = state.GetFirstBoxId(request.ProjectId, request.BoreholeId);
                if (borehole == null || firstBoxId == null)
                {
                    return;
                }

                var box = borehole.Boxes[firstBoxId];
                // Class groups already present mean the box detail is loaded, so the chain
                // continues.
                if (box.ClassGroups.Any())
                {
                    next();
                    return;
                }
                else if (box.LastUpdated.IsFresh())
                {
                    exceptionHandler(new NoBoxClassGroupException("No class groups could be found in the box details"));
                    return;
                }

                // Otherwise the box detail is requested, and this run stops at this step.
                dispatch(BoxActions.FetchBoxDetail(request.ProjectId, request.BoreholeId, box._id));
            }
        }

        private class FetchAllBoxLibraryInfoForBoxHandler : ChainOfResponsibility<LoadBoreholeChainParameters>.Handler
        {
            public override void HandleRequest(LoadBoreholeChainParameters request, Action<Message> dispatch,
                Func<AppState> getState, Action<Exception> exceptionHandler,
                CancellationToken cancellationToken, Action next)
            {
                // Download all box library information
                var state = getState();
                var borehole = state.GetBorehole(request.ProjectId, request.BoreholeId);
                var firstBoxId = state.GetFirstBoxId(request.ProjectId, request.BoreholeId);
                if (borehole == null || firstBoxId == null)
                {
                    return;
                }

                var box = borehole.Boxes[firstBoxId];
                // One class group with BoxLibraryInfo counts as loaded for the whole box, even if
                // other groups still lack it.
                if (box.ClassGroups.Values.Any(x => x.BoxLibraryInfo != null))
                {
                    next();
                    return;
                }

                try
                {
                    dispatch(BoxActions.FetchAllBoxLibraryInfoForBox(request.ProjectId, request.BoreholeId, box._id));
                }
                catch (Exception e)
                {
                    exceptionHandler(e);
                }
            }
        }

        private class FetchClassificationMappingsForBoreholeHandler : ChainOfResponsibility<LoadBoreholeChainParameters>.Handler
        {
            public override void HandleRequest(LoadBoreholeChainParameters request, Action<Message> dispatch,
                Func<AppState> getState, Action<Exception> exceptionHandler,
                CancellationToken cancellationToken, Action next)
            {
                var state = getState();
                var project = state.GetProject(request.ProjectId);
                var spectralClassificationState = state.GetBorehole(request.ProjectId, request.BoreholeId).SpectralClassification;
                    
                // Mappings already in state mean nothing is fetched. The selected filters are
                // checked first, and the chain then continues.
                if (spectralClassificationState.ClassificationMappings.Object != null)
                {
                    // ClassificationMappings have already been downloaded. 
                    // If the mineral filter is set on the borehole, set the one on project.
                    if (project.SpectralClassification.SelectedSpectralClassificationFilter.Object != null
                        && spectralClassificationState.SelectedSpectralClassificationFilter.Object != null
                        && project.SpectralClassification.SelectedSpectralClassificationFilter.Object != spectralClassificationState.SelectedSpectralClassificationFilter.Object)
                    {
                        dispatch(ActionCreator.ChangeSelectedMineralFilterAction(request.ProjectId, request.BoreholeId, 
                            project.SpectralClassification.SelectedSpectralClassificationFilter.Object));
                    }

                    next();
                    return;
                }
                    
                try
                {
                    // Requests the mappings and stops this run. If dispatch throws, the error goes
                    // to the exception callback.
                    dispatch(ActionCreator.FetchClassificationMappingsForBorehole(request.ProjectId, request.BoreholeId));
                }
                catch (Exception e)
                {
                    exceptionHandler(e);
                }
            }
        }
      
        /// <summary>
        /// Last handler, reached only when every earlier step found its data present. It sends the
        /// success message with a bare new object() as the result and does not call next().
        /// </summary>
        private class LoadBoreholeChainSuccessHandler : ChainOfResponsibility<LoadBoreholeChainParameters>.Handler
        {
            public override void HandleRequest(LoadBoreholeChainParameters request, Action<Message> dispatch,
                Func<AppState> getState, Action<Exception> exceptionHandler, CancellationToken cancellationToken, Action next)
            {
                dispatch(new LoadBoreholeChainSuccess(request.ProjectId, request.BoreholeId, new object()));
            }
        }

    }
}
