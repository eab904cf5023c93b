/*
 * Sorts a project's editable used mineral groups by a caller-chosen string key, in either
 * direction, and publishes the result. Execute dispatches Started, then on a thread-pool task
 * reads the groups from current state, copies them into a new list and sorts the copy with
 * AlphabeticallyComparer. It finishes by dispatching Success with that list, or Failure with any
 * exception. The three messages extend shared mineral-group message bases and override their
 * ProjectId, list and exception properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    internal class OrderByAlphabetically : AsyncAction<AppState>
    {
        public const string Type = "OrderByAlphabetically";

        private readonly string _projectId;

        private readonly bool _ascending;

        /// <summary>
        /// Picks the string each group is sorted by; it is invoked for both operands on every
        /// comparison.
        /// </summary>
        private readonly Func<EditableUsedMineralGroupModel, string> _getProperty;

        public OrderByAlphabetically(string projectId, bool ascending, Func<EditableUsedMineralGroupModel, string> getProperty) : base(Type)
        {
            _projectId = projectId;
            _ascending = ascending;
            _getProperty = getProperty;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new OrderByAlphabeticallyStarted(_projectId));

                // Get project
                var models = await Task.Run(() =>
                {
                    // getState runs here on the pool thread. ToList copies the sequence so Sort
                    // reorders the copy, not the collection held in state.
                    var editableUsedMineralGroupModels = 
                        AppStateSelectors.GetProject(getState(), _projectId)
                            .SpectralClassification.EditableUsedMineralGroups.Object
                            .ToList();

                    var orderByAlphabetically = new AlphabeticallyComparer(_ascending, _getProperty);
                    // List.Sort is not stable, so groups whose keys compare equal, such as
                    // "Quartz" and "quartz", may come out in either order.
                    editableUsedMineralGroupModels.Sort(orderByAlphabetically);

                    return editableUsedMineralGroupModels;

                });

                dispatch(new OrderByAlphabeticallySuccess(_projectId, models));
            }
            catch (Exception exception)
            {
                dispatch(new OrderByAlphabeticallyFailure(_projectId, exception));
            }
        }
    }

    public class AlphabeticallyComparer : IComparer<EditableUsedMineralGroupModel>
    {
        private readonly Func<EditableUsedMineralGroupModel, string> _getProperty;

        private readonly bool _ascending;

        public AlphabeticallyComparer(bool ascending, Func<EditableUsedMineralGroupModel, string> getProperty)
        {
            _ascending = ascending;
            _getProperty = getProperty;
        }

        public int Compare(EditableUsedMineralGroupModel x, EditableUsedMineralGroupModel y)
        {
            // OrdinalIgnoreCase compares character codes ignoring case, and orders null before any
            // string. For "apatite" and "Biotite", A against B gives a negative result, so apatite
            // sorts first when ascending; descending negates it and puts Biotite first.
            return _ascending
                ? string.Compare(_getProperty(x), _getProperty(y), StringComparison.OrdinalIgnoreCase)
                : -string.Compare(_getProperty(x), _getProperty(y), StringComparison.OrdinalIgnoreCase);
        }
    }

    public class OrderByAlphabeticallyStarted : EditableUsedMineralGroupModelStarted
    {
        public const string Type = "OrderByAlphabeticallyStarted";

        /// <summary>
        /// Each message overrides ProjectId and sets it in its own constructor, because the base
        /// constructor receives only the Type string.
        /// </summary>
        public override string ProjectId { get; }
        

        public OrderByAlphabeticallyStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;

        }
    }

    public class OrderByAlphabeticallySuccess : EditableUsedMineralGroupModelSuccess
    {
        public const string Type = "OrderByAlphabeticallySuccess";

        public override string ProjectId { get; }

        /// <summary>
        /// Holds the sorted copy built in Execute.
        /// </summary>
        public override List<EditableUsedMineralGroupModel> MineralGroupModels { get; }

        public OrderByAlphabeticallySuccess(string projectId, List<EditableUsedMineralGroupModel> mineralGroupModels) : base(Type)
        {
            ProjectId = projectId;

            MineralGroupModels = mineralGroupModels;

        }
    }

    public class OrderByAlphabeticallyFailure : EditableUsedMineralGroupModelFailure
    {
        public const string Type = "OrderByAlphabeticallyFailure";

        public override string ProjectId { get; }

        public override Exception Exception { get; }
        
        public OrderByAlphabeticallyFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }
    }
}
