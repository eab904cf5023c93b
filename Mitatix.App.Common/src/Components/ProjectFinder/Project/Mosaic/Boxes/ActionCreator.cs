/*
 * Builds request messages for one box, named by project, borehole and box ids, by resolving a
 * service from the MvvmCross container on each call and passing it into the returned message with
 * the ids.
 */
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.SpectralOperations;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes
{
    public static class ActionCreator
    {
        public static Message FetchBoxDetail(string projectId, string boreholeId, string boxId)
        {
            // The interface must be registered in the container before this runs; the resolved
            // instance travels inside the message.
            var somClassGroupRetriever = Mvx.Resolve<IMultiSomClassGroupRetriever>();
            return new FetchBoxClassGroups(projectId, boreholeId, boxId, somClassGroupRetriever);
        }
        
        public static Message FetchAllBoxLibraryInfoForBox(string projectId, string boreholeId, string boxId)
        {
            // Same pattern as FetchBoxDetail, but with the read model in place of the retriever.
            var somInfoReadModel = Mvx.Resolve<IBoxSomInfoReadModel>();
            return new FetchAllBoxLibraryInfoForBox(projectId, boreholeId, boxId, somInfoReadModel);
        }
    }
}
