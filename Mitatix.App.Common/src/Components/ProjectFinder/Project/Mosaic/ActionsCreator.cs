/*
 * Builds the Redux messages for the borehole mosaic: starting a download, cancelling one, marking
 * one as started, and fetching a borehole's details. Each method only constructs a message and
 * returns it for the caller to dispatch. LoadBoreholeDetails also takes every read model its fetch
 * message needs from the MvvmCross container at the time of the call.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using MvvmCross.Platform;
using AutoMapper;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic
{
    public static class ActionsCreator
    {

        public static Message DownloadBorehole(string projectId, string boreholeId, MvxComponent<AppState> viewModel)
        {
            return new DownloadBoreholeAction<AppState>(projectId, boreholeId, viewModel);
        }

        public static Message CancelBoreholeDownload(string boreholeId)
        {
            return new CancelBoreholeDownloadAction(boreholeId);
        }

        public static Message DownloadBoreholeStarted(string projectId, string boreholeId)
        {
            return new DownloadBoreholeStarted(projectId, boreholeId);
        }

        /// <summary>
        /// doneCallback defaults to null and is handed to the message unchanged, so callers that
        /// don't need to be told when the fetch ends can leave it out.
        /// </summary>
        public static Message LoadBoreholeDetails(string projectId, string boreholeId, Action doneCallback = null)
        {

            // All eight services are resolved again on each call rather than held, so they must
            // already be registered with the container before this runs.
            var boxReadModel = Mvx.Resolve<IBoxReadModel>();
            var boreholeProductReadModel = Mvx.Resolve<IBoreholeProductReadModel>();
            var imageProductHierarchyReadModel = Mvx.Resolve<IImageProductHierarchyReadModel>();
            var mineralLegendReadModel = Mvx.Resolve<IMineralLegendReadModel>();
            var colourRangeReadModel = Mvx.Resolve<IColourRangeReadModel>();
            var boxMetaDataReadModel = Mvx.Resolve<IBoxMetaDataReadModel>();
            var segmentReadModel = Mvx.Resolve<ISegmentReadModel>();
            var boreholeMetadataReadModel = Mvx.Resolve<IBoreholeMetadataService>();
            // segmentReadModel is passed before boxMetaDataReadModel, which is not the order in
            // which they were resolved above.
            return new FetchBoreholeDetails(projectId, boreholeId, boxReadModel, boreholeProductReadModel, 
                imageProductHierarchyReadModel,  mineralLegendReadModel,  colourRangeReadModel,  segmentReadModel,  boxMetaDataReadModel, boreholeMetadataReadModel, doneCallback);
        }
       
    }
}
