/*
 * Messages for the stages of a capture-details fetch. Each carries the ProjectId through
 * IProjectSpecific. Each passes nameof of its own class to the base, which matches its Type
 * constant.
 */
using System;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Actions
{
    /// <summary>
    /// Dispatched just before the read model is called, after the busy and freshness checks have
    /// passed.
    /// </summary>
    public class FetchProjectCaptureDetailsStarted : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectCaptureDetailsStarted";

        public FetchProjectCaptureDetailsStarted(string projectId) : base(nameof(FetchProjectCaptureDetailsStarted))
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    /// <summary>
    /// Carries the CaptureResponseDto exactly as returned by the read model.
    /// </summary>
    public class FetchProjectCaptureDetailsSuccess : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectCaptureDetailsSuccess";

        public FetchProjectCaptureDetailsSuccess(string projectId, CaptureResponseDto captureResponse) : base(nameof(FetchProjectCaptureDetailsSuccess))
        {
            ProjectId = projectId;
            CaptureResponse = captureResponse;
        }

        public string ProjectId { get; }
        
        public CaptureResponseDto CaptureResponse { get; }
        public DateTime Timestamp { get; } 
    }

    /// <summary>
    /// Carries the caught exception as is. Cancellation of the request also arrives here.
    /// </summary>
    public class FetchProjectCaptureDetailsFailed : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectCaptureDetailsFailed";

        public FetchProjectCaptureDetailsFailed(string projectId, Exception exception) : base(nameof(FetchProjectCaptureDetailsFailed))
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        
        public Exception Exception { get; }
    }

    /// <summary>
    /// Sent only when the state is fresh and force is off, meaning no request was made. A
    /// successful fetch sends Success instead.
    /// </summary>
    public class FetchProjectCaptureDetailsCompleted : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectCaptureDetailsCompleted";

        public FetchProjectCaptureDetailsCompleted(string projectId) : base(nameof(FetchProjectCaptureDetailsCompleted))
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
