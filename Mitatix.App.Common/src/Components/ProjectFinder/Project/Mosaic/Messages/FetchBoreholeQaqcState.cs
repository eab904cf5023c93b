/*
 * Loads a borehole's QAQC state from a read model and reports it as Started, Success or Failure
 * messages. Execute only forwards its captured ids and read model to the static Run, so other code
 * can start the same guarded fetch with its own dispatch and state accessor. Run reads the current
 * AppState and goes ahead only when the borehole has no unsaved mineral class mappings and its
 * QAQC state was not updated recently. When that check fails, nothing is dispatched at all.
 */
using System;
using System.Linq;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using IXTADOR.Shared.Services.General.Extensions;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    public class FetchBoreholeQaqcState : AsyncAction<AppState>
    {
        public const string Type = "FetchBoreholeQaqcState";

        private readonly string projectId;
        private readonly string boreholeId;
        private readonly IBoreholeQAQCStateReadWriteModel readModel;

        public FetchBoreholeQaqcState(string projectId, string boreholeId, IBoreholeQAQCStateReadWriteModel readModel) : base(Type)
        {
            this.projectId = projectId;
            this.boreholeId = boreholeId;
            this.readModel = readModel;
        }

        public override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            return Run(dispatch, getState, cancellationToken, projectId, boreholeId, readModel);
        }

        /// <summary>
        /// The borehole comes from the current state, and its SpectralClassification and QaqcState
        /// are read before the guard's conditions are evaluated.
        /// </summary>
        public static async Task Run(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken, string projectId, string boreholeId, IBoreholeQAQCStateReadWriteModel readModel)
        {
            var project = AppStateSelectors.GetProject(getState(), projectId);
            // Find out if we have already fetched this borehole's QAQC State
            var borehole = AppStateSelectors.GetBorehole(getState(), boreholeId);

            var spectralClassificationState = borehole.SpectralClassification;
            // A fetch requires a non-null boreholeId, no unsaved mineral class mappings, and a
            // LastUpdated that IsYoungerThan does not place within 20 minutes. For example, a
            // state updated 5 minutes ago is left alone, while one updated 30 minutes ago is
            // fetched again.
            if (boreholeId != null
                && spectralClassificationState.UnsavedMineralClassMappings.Object.Any() == false
                && !borehole.QaqcState.LastUpdated.IsYoungerThan(TimeSpan.FromMinutes(20)))
            {
                try
                {
                    // Started is dispatched only once the guard has passed, so a skipped fetch
                    // leaves no Started without a matching outcome.
                    dispatch(new FetchBoreholeQaqcStateStarted(projectId, boreholeId));
                    // The read model's result is converted with ToModel before dispatch. An
                    // exception from the call or from the conversion goes to the catch, and no
                    // Success is sent.
                    var qaqc = (await readModel.BoreholeQAQCState(projectId, boreholeId)).ToModel();
                    dispatch(new FetchBoreholeQaqcStateSuccess(projectId, boreholeId, qaqc));
                }
                catch (Exception ex)
                {
                    // The exception is carried in the message and not rethrown, so Run completes
                    // normally even when the fetch fails.
                    dispatch(new FetchBoreholeQaqcStateFailure(projectId, boreholeId, ex));
                }
            }
        }
    }

    public class FetchBoreholeQaqcStateStarted : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "FetchBoreholeQaqcStateStarted";

        public string ProjectId { get; }
        public string BoreholeId { get; }

        public FetchBoreholeQaqcStateStarted(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
    }

    public class FetchBoreholeQaqcStateSuccess : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "FetchBoreholeQaqcStateSuccess";

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public BoreholeQAQCState BoreholeQAQCState { get; }

        public FetchBoreholeQaqcStateSuccess(string projectId, string boreholeId, BoreholeQAQCState result) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoreholeQAQCState = result;
        }
    }

    public class FetchBoreholeQaqcStateFailure : Message, IProjectSpecific, IBoreholeSpecific
    {
        /// <summary>
        /// The type string ends in "Failed" while the class name ends in "Failure", so code
        /// matching on type must use this constant.
        /// </summary>
        public const string Type = "FetchBoreholeQaqcStateFailed";

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public Exception Exception { get; }

        public FetchBoreholeQaqcStateFailure(string projectId, string boreholeId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
        }
    }
}
