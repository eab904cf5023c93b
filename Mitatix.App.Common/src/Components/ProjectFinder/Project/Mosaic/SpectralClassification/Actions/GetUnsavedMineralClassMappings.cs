/*
 * Works out which mineral class mappings of a borehole are still unsaved. It compares the saved
 * classification mappings in state with the editable ones after mapping them back through
 * ToOriginal. It dispatches a started message, does the comparison on the thread pool, and then
 * dispatches success with the result or failure with the exception. The cancellation token is not
 * used.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using Mitatix.App.Common.General;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class GetUnsavedMineralClassMappings : AsyncAction<AppState>
    {
        public new const string Type = "GetUnsavedMineralClassMappings";

        private readonly string _boreholeId;
        private readonly string _projectId;

        public GetUnsavedMineralClassMappings(string projectId, string boreholeId) : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                // Sent inside the try block, so a throw here also produces a failure message.
                dispatch(new GetUnsavedMineralClassMappingsStarted(_projectId, _boreholeId));

                // The state is read once, on the calling thread; the background lambda works only
                // on this borehole state object.
                var boreholeState = getState().GetBoreholeState(_boreholeId);

                var results = await Task.Run(() =>
                {
                    var state = boreholeState.SpectralClassification;
                    var stateClassificationMappings = state.ClassificationMappings.Object;
                    var editableClassificationMappingDisplays = state.EditableMineralClassMappings.Object;

                    // With no editable mappings the null-conditional makes this null, and null is
                    // what the comparison receives.
                    var displayClassificationMappings = editableClassificationMappingDisplays?.ToOriginal(_boreholeId, state.ClassificationMappings.Object);

                    // Exceptions thrown in here reach the catch below through the awaited
                    // Task.Run.
                    return stateClassificationMappings.GetUnsavedMineralClassMappings(displayClassificationMappings);
                });
                dispatch(new GetUnsavedMineralClassMappingsSuccess(_projectId, _boreholeId, results));
            }
            catch (Exception exception)
            {
                dispatch(new GetUnsavedMineralClassMappingsFailure(_projectId, _boreholeId, exception));
            }
        }
    }
}
