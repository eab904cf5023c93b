/*
 * Updates which boreholes are selected in a project's spectral classification by building a new
 * selection list and dispatching it. Execute dispatches a start message and reads the current
 * selection from the app state on a background task. It drops any entry with the same borehole id
 * as the given borehole, adds the given borehole back when it is to be selected, and dispatches
 * success with the new list. Any exception along the way is dispatched as a failure message
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class ChangeBoreholeSelection : AsyncAction<AppState>
    {
        public const string Type = "ChangeBoreholeSelection";

        private readonly string _projectId;
        private readonly ProjectMineralSpectralClassificationBoreholeItemViewModel _borehole;
        private readonly bool _selected;

        public ChangeBoreholeSelection(string projectId, ProjectMineralSpectralClassificationBoreholeItemViewModel borehole,
            bool selected) : base(Type)
        {
            _projectId = projectId;
            _borehole = borehole;
            _selected = selected;
        }

        /// <summary>
        /// Started goes out first, then Success, or Failed if anything in the try block throws.
        /// Every message is tagged with the project id.
        /// </summary>
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new ChangeBoreholeSelectionStarted(_projectId));

            try
            {
                var newSelectedBoreholes = await Task.Run<List<ProjectMineralSpectralClassificationBoreholeItemViewModel>>(() =>
                {
                    // The current selection is copied into a fresh list, so the list held in the
                    // state is left untouched and the Success message gets a list of its own.
                    var result = new List<ProjectMineralSpectralClassificationBoreholeItemViewModel>(
                        AppStateSelectors.GetProject(getState(), _projectId).SpectralClassification.SelectedBoreholes.Object);
                    // Matching is by BoreholeId, not by reference, so the given view model
                    // replaces any other instance for the same borehole. For example, with [A, B]
                    // selected, selecting B again gives [A, B] holding the new B instance, and
                    // deselecting B gives [A]. Deselecting a borehole that is not in the list
                    // leaves the list as it was.
                    var existingItem = result.FirstOrDefault(x => x.BoreholeId == _borehole.BoreholeId);
                    if (existingItem != null)
                    {
                        result.Remove(existingItem);
                    }
                    if (_selected)
                    {
                        result.Add(_borehole);
                    }
                    return result;
                });

                dispatch(new ChangeBoreholeSelectionSuccess(_projectId, newSelectedBoreholes));
            }
            catch (Exception e)
            {
                dispatch(new ChangeBoreholeSelectionFailed(_projectId, e));
            }
        }
    }

    public class ChangeBoreholeSelectionStarted : Message, IProjectSpecific
    {
        public const string Type = "ChangeBoreholeSelectionStarted";
        public ChangeBoreholeSelectionStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public class ChangeBoreholeSelectionSuccess : Message, IProjectSpecific
    {
        public const string Type = "ChangeBoreholeSelectionSuccess";

        public ChangeBoreholeSelectionSuccess(string projectId,
            List<ProjectMineralSpectralClassificationBoreholeItemViewModel> selectedBoreholes) : base(Type)
        {
            ProjectId = projectId;
            Result = selectedBoreholes;
        }

        public string ProjectId { get; }
        public List<ProjectMineralSpectralClassificationBoreholeItemViewModel> Result { get; }
    }

    public class ChangeBoreholeSelectionFailed : Message, IProjectSpecific
    {
        public ChangeBoreholeSelectionFailed(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public const string Type = "ChangeBoreholeSelectionFailed";

        public string ProjectId { get; }
        public Exception Exception { get; }
    }
}
