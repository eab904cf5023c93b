/*
 * Sets whether a borehole is in feet through the borehole metadata service and reports the outcome
 * with three messages keyed by project and borehole. Execute dispatches Started, awaits the
 * service, and dispatches Success or Failed; both result messages carry the requested inFeet
 * value. Failure can arrive two ways, as an exception returned by the service or one thrown from
 * it, and both produce the same Failed message.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using Mitatix.App.Common.Redux;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class UpdateBoreholeIsInFeet : AsyncAction<AppState>
    {
        public const string Type = "UpdateBoreholeIsInFeet";

        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly IBoreholeMetadataService _boreholeMetadataService;
        private readonly bool _inFeet;

        public UpdateBoreholeIsInFeet(string projectId, 
            string boreholeId, 
            IBoreholeMetadataService boreholeMetadataService, 
            bool inFeet) : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            _boreholeMetadataService = boreholeMetadataService;
            _inFeet = inFeet;
        }

        public async override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new UpdateBoreholeIsInFeetStarted(_projectId, _boreholeId));

            try
            {
                // The service reports failure by returning an Exception, and null means the update
                // succeeded. For example, a returned exception leads to Failed holding that
                // exception and the requested inFeet, and the return below skips Success.
                var exception = await _boreholeMetadataService.UpdateBoreholeIsInFeet(_projectId, _boreholeId, _inFeet);
                if (exception != null)
                {
                    dispatch(new UpdateBoreholeIsInFeetFailed(_projectId, _boreholeId, exception, _inFeet));
                    // Without this return, Success would also be dispatched after Failed.
                    return;
                }
                dispatch(new UpdateBoreholeIsInFeetSuccess(_projectId, _boreholeId, _inFeet));
            }
            catch (Exception exception)
            {
                // Covers exceptions thrown rather than returned by the service, reported the same
                // way.
                dispatch(new UpdateBoreholeIsInFeetFailed(_projectId, _boreholeId, exception, _inFeet));
            }
        }
    }

    /// <summary>
    /// IBoreholeSpecific lives in the Mosaic messages namespace, which this file does not import,
    /// hence the fully qualified name.
    /// </summary>
    public class UpdateBoreholeIsInFeetStarted : Message, IProjectSpecific, Components.ProjectFinder.Project.Mosaic.Messages.IBoreholeSpecific
    {
        public const string Type = "UpdateBoreholeIsInFeetStarted";

        public UpdateBoreholeIsInFeetStarted(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }

    public class UpdateBoreholeIsInFeetSuccess : Message, IProjectSpecific, Components.ProjectFinder.Project.Mosaic.Messages.IBoreholeSpecific
    {
        public const string Type = "UpdateBoreholeIsInFeetSuccess";

        public UpdateBoreholeIsInFeetSuccess(string projectId, string boreholeId, bool inFeet) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            InFeet = inFeet;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public bool InFeet { get; }
    }

    public class UpdateBoreholeIsInFeetFailed : Message, IProjectSpecific, Components.ProjectFinder.Project.Mosaic.Messages.IBoreholeSpecific
    {
        public const string Type = "UpdateBoreholeIsInFeetFailed";

        public UpdateBoreholeIsInFeetFailed(string projectId, string boreholeId, Exception exception, bool inFeet) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
            // This is the requested value, not a confirmed one, since the update did not succeed.
            InFeet = inFeet;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public Exception Exception { get; }
        public bool InFeet { get; }
    }
}
