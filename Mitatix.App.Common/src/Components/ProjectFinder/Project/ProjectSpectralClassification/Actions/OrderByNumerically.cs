/*
 * Execute dispatches Started, then on a worker thread copies the project's editable mineral groups
 * into a new list and sorts it by the number the caller's selector returns. Finally it dispatches
 * Success with that list, or Failure with any exception. Any int the caller can compute from a
 * group can serve as the key.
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
    /// <summary>
    /// Sorts a copy of the project's editable mineral groups by a caller-chosen number and reports
    /// the result through Started, Success or Failure messages.
    /// </summary>
    public class OrderByNumerically : AsyncAction<AppState>
    {
        public const string Type = "OrderByNumerically";

        private readonly string _projectId;
        private readonly bool _ascending;
        /// <summary>
        /// Called twice for each comparison. An exception it throws is wrapped by List.Sort in an
        /// InvalidOperationException before the catch turns it into Failure.
        /// </summary>
        private readonly Func<EditableUsedMineralGroupModel, int> _getProperty;

        public OrderByNumerically(string projectId, bool ascending, Func<EditableUsedMineralGroupModel, int> getProperty) : base(Type)
        {
            _projectId = projectId;
            _ascending = ascending;
            _getProperty = getProperty;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new OrderByNumericallyStarted(_projectId));

                var mineralGroupDataModels = await Task.Run(() =>
                {
                    // The state is read when the task runs, not when the action was made. An
                    // unknown project makes the chain throw, which ends in Failure.
                    var list = getState()
                        .GetProject(_projectId)
                        .SpectralClassification
                        .EditableUsedMineralGroups
                        .Object
                        .ToList();

                    // int.CompareTo avoids the overflow that subtracting keys could cause. Keys 3,
                    // 1, 2 come out 1, 2, 3 ascending and 3, 2, 1 descending. Equal keys may end
                    // up in any order, as List.Sort is not stable. An empty or one-item list never
                    // calls the selector.
                    list.Sort((x, y) => _ascending
                        ? _getProperty(x).CompareTo(_getProperty(y))
                        : _getProperty(y).CompareTo(_getProperty(x)));

                    return list;
                });

                dispatch(new OrderByNumericallySuccess(_projectId, mineralGroupDataModels));
            }
            catch (Exception e)
            {
                dispatch(new OrderByNumericallyFailure(_projectId, e));
            }
        }
    }

    public class OrderByNumericallyStarted : EditableUsedMineralGroupModelStarted, IProjectSpecific
    {
        public const string Type = "OrderByNumericallyStarted";

        public override string ProjectId { get; }

        public OrderByNumericallyStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }

    public class OrderByNumericallySuccess : EditableUsedMineralGroupModelSuccess, IProjectSpecific
    {
        public const string Type = "OrderByNumericallySuccess";

        public override string ProjectId { get; }
        public override List<EditableUsedMineralGroupModel> MineralGroupModels { get; }

        public OrderByNumericallySuccess(string projectId, List<EditableUsedMineralGroupModel> mineralGroupModels) : base(Type)
        {
            ProjectId = projectId;
            MineralGroupModels = mineralGroupModels;
        }
    }

    public class OrderByNumericallyFailure : EditableUsedMineralGroupModelFailure, IProjectSpecific
    {
        public const string Type = "OrderByNumericallyFailure";

        public override string ProjectId { get; }
        public override Exception Exception { get; }

        public OrderByNumericallyFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }
    }
}
