/*
 * Messages for the stages of a mineral-map availability fetch. Each exposes ProjectId through
 * IProjectSpecific. Each gives the base the nameof of its own class, which is identical to its
 * Type constant.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Files;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Actions
{
    /// <summary>
    /// Dispatched after the busy and freshness checks pass, immediately before the read model is
    /// queried.
    /// </summary>
    public class FetchProjectMineralMapAvailabilityStarted : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectMineralMapAvailabilityStarted";


        public FetchProjectMineralMapAvailabilityStarted(string projectId) : base(nameof(FetchProjectMineralMapAvailabilityStarted))
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    /// <summary>
    /// Carries the availability list returned by the read model, with one
    /// ProjectImageProductSectionAvailabilityDto per entry. The list is passed on without being
    /// copied or filtered.
    /// </summary>
    public class FetchProjectMineralMapAvailabilitySuccess : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectMineralMapAvailabilitySuccess";

        public FetchProjectMineralMapAvailabilitySuccess(string projectId, List<ProjectImageProductSectionAvailabilityDto> availabilityData) : base(nameof(FetchProjectMineralMapAvailabilitySuccess))
        {
            ProjectId = projectId;
            MineralMapAvailability = availabilityData;
        }

        public string ProjectId { get; }        
        public List<ProjectImageProductSectionAvailabilityDto> MineralMapAvailability { get; }  
    }

    /// <summary>
    /// Carries whatever exception the read model call threw, unwrapped.
    /// </summary>
    public class FetchProjectMineralMapAvailabilityFailed : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectMineralMapAvailabilityFailed";

        public FetchProjectMineralMapAvailabilityFailed(string projectId, Exception exception) : base(nameof(FetchProjectMineralMapAvailabilityFailed))
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        
        public Exception Exception { get; }
    }

    /// <summary>
    /// Signals that cached state was fresh and not forced, so no request was made. A fetch that
    /// actually runs ends with Success or Failed instead.
    /// </summary>
    public class FetchProjectMineralMapAvailabilityCompleted : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectMineralMapAvailabilityCompleted";

        public FetchProjectMineralMapAvailabilityCompleted(string projectId) : base(nameof(FetchProjectMineralMapAvailabilityCompleted))
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
