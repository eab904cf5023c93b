/*
 * Holds the store messages and the async action that load project-wide QAQC metadata, plus a
 * message that carries a tray and sensor with a QAQC flag. FetchProjectQualityAssurance reads the
 * project's state-update object from the current QualityAssurance state and decides whether to
 * fetch. When it fetches, it dispatches Started, then either Success with the metadata and a
 * timestamp, or Failed with the exception. The Completed message is dispatched only on the early
 * path where the data is fresh and no fetch is forced. Every message passes its own Type constant
 * to the Message base constructor.
 */
using IXTADOR.Shared.Services;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using System;
using IXTADOR.Shared.Services.Quality;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.Masking.QualityAssurance.Messages;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance.Actions
{
    /// <summary>
    /// Names one tray and sensor in a given editing state, plus the QAQC value to apply; the fields
    /// match those of TrayQaqcIdentifier.
    /// </summary>
    public class CreateQaqcOverrideItem : Message, IBoreholeSpecific, IProjectSpecific
    {
        public const string Type = "CreateQaqcOverrideItem";

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string BoxId { get; }
        public Sensor Sensor { get; }
        public bool Qaqc { get; }
        public NavigationState.EditingState EditingState { get; }

        public CreateQaqcOverrideItem(string projectId, string boreholeId, string boxId, Sensor sensor,
            NavigationState.EditingState editingState, bool qaqc) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            Sensor = sensor;
            Qaqc = qaqc;
            EditingState = editingState;
        }
    }

    public class FetchProjectQualityAssurance : AsyncAction<AppState>
    {
        public const string Type = "FetchProjectQualityAssurance";

        private readonly string _projectId;
        private readonly IQualityStore _qualityStore;
        private readonly bool _force;

        public FetchProjectQualityAssurance(string projectId, IQualityStore qualityStore, bool force) : base(Type)
        {
            _projectId = projectId;
            _qualityStore = qualityStore;
            _force = force;
        }

        /// <summary>
        /// Runs at most one store round trip per call and reports the outcome only through
        /// dispatched messages, never by throwing.
        /// </summary>
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // Uses GetOrCreate, so a project with no entry yet still yields an object to test for
            // busy and fresh.
            var stateUpdateObject = QualityAssuranceStateSelectors.GetOrCreateProjectQAQCStateUpdateObject(getState().MaskingState.QualityAssurance, _projectId);

            // A fetch already in flight for this project makes this call return without
            // dispatching anything, which keeps requests from overlapping.
            if (stateUpdateObject.IsBusy)
            {
                return;
            }

            // A fresh entry is reused unless force is true; for example, force=false with fresh
            // data dispatches only Completed and never calls the store.
            if (stateUpdateObject.IsFresh() && !_force)
            {
                dispatch(new FetchProjectQualityAssuranceCompleted(_projectId));
                return;
            }

            // Dispatched before the first await, so Started always comes before Success or Failed
            // for the same call.
            dispatch(new FetchProjectQualityAssuranceStarted(_projectId));

            try
            {
                // Two awaited calls: the store first returns the project QAQC object, then that
                // object supplies the metadata list.
                var projectQaqc = await _qualityStore.GetProjectQAQC(_projectId, cancellationToken);

                var projectMetaData = await projectQaqc.GetQAQCMetaData(cancellationToken);

                // The timestamp is local time, taken after the metadata has arrived.
                dispatch(new FetchProjectQualityAssuranceSuccess(_projectId, projectMetaData, DateTime.Now));
            }
            catch (Exception exception)
            {
                // Any exception from either await, including cancellation through the token,
                // becomes a Failed message.
                dispatch(new FetchProjectQualityAssuranceFailed(_projectId, exception));
            }
        }
    }

    
    public class FetchProjectQualityAssuranceStarted : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectQualityAssuranceStarted";

        public FetchProjectQualityAssuranceStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class FetchProjectQualityAssuranceSuccess : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectQualityAssuranceSuccess";

        public FetchProjectQualityAssuranceSuccess(string projectId, List<BoxQAQCMetaDataDto> projectMetaData,
            DateTime timestamp) : base(Type)
        {
            ProjectId = projectId;
            ProjectMetaData = projectMetaData;
            Timestamp = timestamp;
        }

        public string ProjectId { get; }
        public List<BoxQAQCMetaDataDto> ProjectMetaData { get; }
        public DateTime Timestamp { get; }
    }

    public class FetchProjectQualityAssuranceFailed : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectQualityAssuranceFailed";

        public FetchProjectQualityAssuranceFailed(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public Exception Exception { get; }
    }

    public class FetchProjectQualityAssuranceCompleted : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectQualityAssuranceCompleted";

        public FetchProjectQualityAssuranceCompleted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
