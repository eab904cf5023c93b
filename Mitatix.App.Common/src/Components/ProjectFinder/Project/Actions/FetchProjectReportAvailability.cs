/*
 * Fetches report availability for one project and reports progress by dispatching messages.
 * Execute reads the project's ReportAvailabilityState from the current state. It does nothing
 * while a fetch is busy, and it dispatches only Completed when the data is fresh and force is
 * false. Otherwise it dispatches Started, then either Success with the loaded list or Failed with
 * the caught exception. Each message carries the project id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Actions
{
    public class FetchProjectReportAvailability : AsyncAction<AppState>
    {
        public const string Type = "FetchProjectReportAvailability";
        private readonly string _projectId;
        private readonly IReportAvailabilityReadModel _reportAvailabilityReadModel;
        private readonly bool _force;

        /// <summary>
        /// Force defaults to false, so a plain call reuses fresh state.
        /// </summary>
        public FetchProjectReportAvailability(string projectId, IReportAvailabilityReadModel reportAvailabilityReadModel, bool force = false)
            : base(Type)
        {
            _projectId = projectId;
            _reportAvailabilityReadModel = reportAvailabilityReadModel;
            _force = force;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // The result of GetProject is dereferenced without a null check, so a project for this
            // id must already exist in state.
            UpdateObject<List<ReportAvailabilityModel>> reportAvailabilityState = AppStateSelectors.GetProject(getState(), _projectId).ReportAvailabilityState ;

            // Returning here without any dispatch means a request made during a running fetch
            // produces no Completed message of its own.
            if (reportAvailabilityState.IsBusy)
            {
                return;
            }
            
            // Force skips the freshness check; without it, fresh data ends the action with
            // Completed alone, with no Started or Success.
            if (!_force && reportAvailabilityState.IsFresh())
            {
                dispatch(new FetchProjectReportAvailabilityCompleted(_projectId));
                return;
            }
        
            // Dispatched before the await, so it always precedes the Success or Failed message for
            // the same fetch.
            dispatch(new FetchProjectReportAvailabilityStarted(_projectId));

            try
            {
                // The returned list is handed to the Success message as is.
                List<ReportAvailabilityModel> availabilityData = await _reportAvailabilityReadModel.ForProject(_projectId);
                dispatch(new FetchProjectReportAvailabilitySuccess(_projectId, availabilityData));
            }
            catch (Exception ex)
            {
                // Any exception thrown in the try block, including one thrown while dispatching
                // Success, becomes a Failed message rather than escaping Execute.
                dispatch(new FetchProjectReportAvailabilityFailed(_projectId, ex));
            }
        }
    }

    

    public class FetchProjectReportAvailabilityStarted: Message, IProjectSpecific
    {
        public const string Type = "FetchProjectReportAvailabilityStarted";
        
        public FetchProjectReportAvailabilityStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
        public string ProjectId { get; }
    }

    public class FetchProjectReportAvailabilitySuccess : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectReportAvailabilitySuccess";
        public FetchProjectReportAvailabilitySuccess(string projectId, List<ReportAvailabilityModel> availabilityData) : base(Type)
        {
            ProjectId = projectId;
            ReportAvailability = availabilityData;
        }

        public string ProjectId { get; }
        public List<ReportAvailabilityModel> ReportAvailability { get; }
    }
    
    public class FetchProjectReportAvailabilityFailed: Message, IProjectSpecific
    {
        public const string Type = "FetchProjectReportAvailabilityFailed";
        public FetchProjectReportAvailabilityFailed(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }
        
        public string ProjectId { get; }
        public Exception Exception { get; }
    }

    public class FetchProjectReportAvailabilityCompleted: Message, IProjectSpecific
    {
        public const string Type = "FetchProjectReportAvailabilityCompleted";
        public FetchProjectReportAvailabilityCompleted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
        
        public string ProjectId { get; }
    }
}
