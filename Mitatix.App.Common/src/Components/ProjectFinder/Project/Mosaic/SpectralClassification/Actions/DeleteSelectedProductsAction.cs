/*
 * Deletes the downstream products tied to a borehole's current spectral classification selection
 * and reports progress through three messages. The action holds the write model and the project
 * and borehole ids. When run, it dispatches Started, reads the selected filter from the current
 * app state, and asks the write model to delete products for that filter's sensor and
 * classification group file type. It then dispatches Success, or Failure carrying the exception.
 * Each message carries both ids and implements IBoreholeSpecific.
 */
using System;
using System.Threading;
using IXTADOR.Shared.Services.Classification;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Redux;
using IBoreholeSpecific = Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages.IBoreholeSpecific;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    /// <summary>
    /// The filter to delete for is not captured at construction. It is read from state when Execute
    /// runs, so a selection that changes between construction and execution is the one used.
    /// </summary>
    public class DeleteSelectedProductsAction : AsyncAction<AppState>
    {
        public const string Type = "DeleteSelectedProductsAction";

        private string _projectId;
        private string _boreholeId;
        private IClassificationWriteModel _classificationWriteModel;

        public DeleteSelectedProductsAction(
            IClassificationWriteModel classificationWriteModel,
            string projectId, 
            string boreholeId) : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            _classificationWriteModel = classificationWriteModel;
        }

        public override async System.Threading.Tasks.Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // Dispatched before the try block, so Started is sent on every run and is then
            // followed by Success or Failure.
            dispatch(new DeleteSelectedProductsActionStarted(_projectId, _boreholeId));
            try
            {
                // If this state lookup throws, or the delete below throws, the exception is caught
                // and turned into a Failure message.
                SpectralClassificationFilter currentFilter = AppStateSelectors.GetBoreholeState(getState(), _boreholeId).SpectralClassification.SelectedSpectralClassificationFilter.Object;
                await _classificationWriteModel.DeleteDownStreamProducts(_projectId, _boreholeId, currentFilter.Sensor, currentFilter.ClassificationGroup.LIB_FILETYPEID);
                dispatch(new DeleteSelectedProductsActionSuccess(_projectId, _boreholeId));
            }
            catch (Exception exception)
            {
                // The exception is passed on inside the message and not rethrown, so the task
                // returned by Execute completes normally.
                dispatch(new DeleteSelectedProductsActionFailure(_projectId, _boreholeId, exception));
            }
        }
    }

    public class DeleteSelectedProductsActionStarted : Message, IBoreholeSpecific
    {
        public const string Type = "DeleteSelectedProductsActionStarted";
        public string ProjectId { get; }
        public string BoreholeId { get; }

        public DeleteSelectedProductsActionStarted(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
    }

    public class DeleteSelectedProductsActionSuccess : Message, IBoreholeSpecific
    {
        public const string Type = "DeleteSelectedProductsActionSuccess";
        public string ProjectId { get; }
        public string BoreholeId { get; }

        public DeleteSelectedProductsActionSuccess(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
    }

    public class DeleteSelectedProductsActionFailure : Message, IBoreholeSpecific
    {
        public const string Type = "DeleteSelectedProductsActionFailure";
        public string ProjectId { get; }
        public string BoreholeId { get; }
        public Exception Exception { get; }

        public DeleteSelectedProductsActionFailure(string projectId, string boreholeId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
        }
    }
}
