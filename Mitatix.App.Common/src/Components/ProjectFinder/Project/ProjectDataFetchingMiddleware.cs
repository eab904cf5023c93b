/*
 * Store middleware that starts the data loads a project needs in response to other messages. When
 * a project is selected it dispatches loads for that project's data and one core log schema fetch
 * for each of the client's core log types. When permissions arrive it loads mineral groups, and
 * loads annotation group instances only if the user can export data. After a message has been
 * passed to next, a finished borehole fetch, whether it succeeded or failed, triggers an image
 * product load, but only for the project that is still current in navigation state.
 */
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;
using System;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;

namespace Mitatix.App.Common.Components.ProjectFinder.Project 
{
    public class ProjectDataFetchingMiddleware : IMiddleware<AppState>
    {
        private readonly IBoreholeProductReadModel _boreholeProductReadModel;
        private readonly IImageProductHierarchyReadModel _imageProductReadModel;

        public ProjectDataFetchingMiddleware(
            IBoreholeProductReadModel boreholeProductReadModel,
            IImageProductHierarchyReadModel imageProductReadModel)
        {
            _boreholeProductReadModel = boreholeProductReadModel;
            _imageProductReadModel = imageProductReadModel;
        }


        /// <summary>
        /// The first switch runs before next(message), so its loads are dispatched before the
        /// triggering message is passed on. The second switch runs after next, so it reads
        /// store.State once the message has gone through the rest of the pipeline.
        /// </summary>
        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            switch (message.MessageType)
            {
                case SelectProject.Type:
                    
                    SelectProject selectProject = message.To<SelectProject>();
         
                    //Start loading  appropriate project data
                    
                    store.Dispatch(Components.ActionsCreator.LoadPermissions(selectProject.ProjectId));

                    store.Dispatch(Components.ActionsCreator.LoadProjectReports(selectProject.ProjectId));
                    
                    store.Dispatch(Components.ActionsCreator.LoadPixelSize(selectProject.ProjectId));

                    store.Dispatch(Components.ActionsCreator.LoadWorkspaces(selectProject.ProjectId));

                    // These two actions get their read models from the Mvx container at the time
                    // of dispatch. The actions above are built by ActionsCreator instead.
                    store.Dispatch(new FetchProjectInformation(
                        selectProject.ProjectId, 
                        Mvx.Resolve<IXTADOR.Shared.Services.ClientResources.IProjectReadModel>()));

                    store.Dispatch(new FetchProjectFileTypeAliases(
                        selectProject.ProjectId, 
                        Mvx.Resolve<IFileTypeAliasReadModel>()));

                    store.Dispatch(Components.ActionsCreator.LoadExternalReportCollections(selectProject.ProjectId));

                    store.Dispatch(new FetchProjectAnnotationDefinitionsAction(selectProject.ProjectId));
                 
                    // Make sure all the core log schemas are in sync 
                    // We do not want to wait for permissions to load to start listening to the featured and favourite core log boreholes
                    foreach (var coreLogState in store.State.CoreLogState.GetTypesFor(selectProject.ClientId))
                    {
                        //Get the core log schema
                        store.Dispatch(Components.ActionsCreator.FetchCoreLogSchemaFor(selectProject.ProjectId, coreLogState.Key, coreLogState.DateModified)); 
                    }

                    break;
                case FetchProjectPermissionsSuccess.Type:

                    var permissions = message.To<FetchProjectPermissionsSuccess>();

                    // only build mosaic UI and core log annotations for users that can export data
                    // not just those that can view images
                    if (permissions.PermissionSet.CanExportData)
                    {
                        // Load the evtaTia annotation values
                        store.Dispatch(new FetchProjectAnnotationGroupInstancesAction(permissions.ProjectId));
                    }
                  
                    //Load spectral mineral group
                    store.Dispatch(ActionCreator.FetchProjectMineralGroups(permissions.ProjectId, false));
                    
                    break;
            }

            next(message);
            //load mosaic products.
            switch (message.MessageType)
            {
                case FetchBoreholesSuccess.Type:

                    var success = message.To<FetchBoreholesSuccess>();
                    
                    // The result is ignored if the user has moved to another project. For example,
                    // if boreholes for project A arrive after the user switches to project B, no
                    // image product load is started for A.
                    if (success.ProjectId == store.State.NavigationState.ProjectId)
                    {
                        store.Dispatch(new LoadProjectImageProducts(Mvx.Resolve<IImageProductHierarchyReadModel>(), success.ProjectId));
                    }
                    break;

                // A failed borehole fetch still starts the image product load, using the same
                // current-project check.
                case FetchBoreholesFailed.Type:
                    
                    var failed = message.To<FetchBoreholesFailed>();

                    if (failed.ProjectId == store.State.NavigationState.ProjectId)
                    {
                        store.Dispatch(new LoadProjectImageProducts(Mvx.Resolve<IImageProductHierarchyReadModel>(), failed.ProjectId));
                    }
                    break;
            }
        }

        /// <summary>
        /// Loads the image product hierarchy for one borehole and dispatches started, success or
        /// failed messages. It returns the exception, or null on success, instead of rethrowing it.
        /// </summary>
        private async Task<Exception> FetchImageProducts(
            Action<Message> dispatch,
            string boreholeId,
            DateTime? modifiedDate)
        {
            dispatch(new FetchImageProductsStarted(boreholeId));

            try
            {
                var products = await _imageProductReadModel.GetProductHierarchyForBorehole(boreholeId, modifiedDate);
                dispatch(new FetchImageProductsSuccess(boreholeId, products, DateTime.Now));

                return null;
            }
            catch (Exception ex)
            {
                dispatch(new FetchImageProductsFailed(boreholeId, ex));

                return ex;
            }
        }

        /// <summary>
        /// There is nothing to set up here; all of the work is done in Handle.
        /// </summary>
        public void Initialize(IStore<AppState> store)
        {
        }
    }
}
