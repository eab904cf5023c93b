/*
 * Builds the project actions from the read models they need. Each method looks its read model up
 * in the MvvmCross container through Mvx.Resolve at call time and passes it to the action's
 * constructor, so callers supply only ids and flags. The actions are only built here; running them
 * is left to whatever dispatches them.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using MvvmCross.Platform;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Actions
{
    using Project = IXTADOR.Shared.Services.ClientResources.DataTransferObjects.Project;

    internal class ActionCreator
    {
        /// <summary>
        /// The force flag is passed through unchanged. The action itself decides whether fresh
        /// cached state lets it skip the request.
        /// </summary>
        public static FetchProjectCaptureDetails CaptureDetails(string projectId, bool force)
        {
            var captureStore = Mvx.Resolve<IProjectCaptureReadModel>();
            return new FetchProjectCaptureDetails(projectId, captureStore, force);
        }

        /// <summary>
        /// Same pattern as CaptureDetails: force lets the action ignore fresh state, but it still
        /// stops while a fetch is busy.
        /// </summary>
        public static FetchProjectMineralMapAvailability FetchProjectMineralMapAvailability(string projectId, bool force)
        {
            var availabilityReadModel = Mvx.Resolve<IProjectImageProductSectionAvailabilityReadModel>();
            return new FetchProjectMineralMapAvailability(projectId, availabilityReadModel, force);
        }

        public static FetchProjectReportAvailability FetchProjectReportAvailability(string projectId, bool force)
        {
            var reportAvailabilityStore = Mvx.Resolve<IReportAvailabilityReadModel>();
            return new FetchProjectReportAvailability(projectId, reportAvailabilityStore, force);
        }

        /// <summary>
        /// Despite the method's name, this returns a FetchBoreholeDepthInfo. Unlike the other
        /// creators it takes no force flag.
        /// </summary>
        public static FetchBoreholeDepthInfo FetchBoreholeSegments(string projectId, string boreholeId)
        {
            var segmentsReadModel = Mvx.Resolve<ISegmentReadModel>();
            return new FetchBoreholeDepthInfo(projectId, boreholeId, segmentsReadModel);
        }

        /// <summary>
        /// Two read models are resolved, one for boreholes and one for borehole groups. Note that
        /// the constructor takes the borehole model before the group model.
        /// </summary>
        public static FetchAllBoreholes FetchAllBoreholes(IList<Project> projects)
        {
            var boreholeReadModel = Mvx.Resolve<IBoreholeReadModel>();
            var boreholeGroupReadModel = Mvx.Resolve<IBoreholeGroupReadModel>();
            return new FetchAllBoreholes(projects, boreholeReadModel, boreholeGroupReadModel);
        }
    }
}
