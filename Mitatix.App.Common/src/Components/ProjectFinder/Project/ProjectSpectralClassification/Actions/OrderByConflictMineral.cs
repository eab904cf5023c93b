/*
 * Sorts a project's editable used mineral groups by how many conflicts each has, off the
 * dispatching thread, and reports the outcome as messages. Execute dispatches a started message,
 * reads the current state inside Task.Run, copies the groups into a new list and sorts that copy
 * with OrderByConflictComparer. The sorted list goes out in a success message. Any exception
 * raised along the way, including while looking up the project, becomes a failure message instead
 * of escaping.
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
    internal class OrderByConflictMineral : AsyncAction<AppState>
    {
        /// <summary>
        /// Hides the base Type and is passed to the base constructor as this action's message type.
        /// </summary>
        public new const string Type = "OrderByConflictMineral";

        private readonly string _projectId;
        private readonly bool _ascending;

        public OrderByConflictMineral(string projectId, bool ascending) : base(Type)
        {
            _projectId = projectId;
            _ascending = ascending;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new OrderByConflictMineralStarted(_projectId));

                // State is read inside the task, so it reflects the store after the started
                // message was dispatched; an exception thrown here surfaces at the await and
                // reaches the catch below.
                var mineralGroupDataModels = await Task.Run(() =>
                {
                    // ToList makes a new list, so Sort reorders the copy rather than the
                    // collection held in state.
                    var list = getState()
                        .GetProject(_projectId)
                        .SpectralClassification
                        .EditableUsedMineralGroups
                        .Object
                        .ToList();

                    var comparer = new OrderByConflictComparer(_ascending);

                    // List.Sort is not stable, so groups with equal conflict counts may not keep
                    // their previous relative order.
                    list.Sort(comparer);

                    return list;
                });

                dispatch(new OrderByConflictMineralSuccess(_projectId, mineralGroupDataModels));
            }
            catch (Exception e)
            {
                dispatch(new OrderByConflictMineralFailure(_projectId, e));
            }
        }
    }

    public class OrderByConflictComparer : IComparer<EditableUsedMineralGroupModel>
    {
        private readonly bool _ascending;

        public OrderByConflictComparer(bool ascending)
        {
            _ascending = ascending;
        }

        public int Compare(EditableUsedMineralGroupModel x, EditableUsedMineralGroupModel y)
        {
            // A null Conflicts collection counts as zero. Counts are non-negative, so the
            // subtraction cannot overflow. For example, x with 3 conflicts and y with 1 gives 2
            // when ascending (x goes after y) and -2 when descending (x comes first).
            return _ascending ? (x.Conflicts?.Count ?? 0) - (y.Conflicts?.Count ?? 0) : (y.Conflicts?.Count ?? 0) - (x.Conflicts?.Count ?? 0);
        }
    }

    public class OrderByConflictMineralStarted : EditableUsedMineralGroupModelStarted, IProjectSpecific
    {
        public new const string Type = "OrderByConflictMineralStarted";

        public override string ProjectId { get; }

        public OrderByConflictMineralStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }

    public class OrderByConflictMineralSuccess : EditableUsedMineralGroupModelSuccess, IProjectSpecific
    {
        public new const string Type = "OrderByConflictMineralSuccess";

        public override string ProjectId { get; }
        public override List<EditableUsedMineralGroupModel> MineralGroupModels { get; }

        public OrderByConflictMineralSuccess(string projectId, List<EditableUsedMineralGroupModel> mineralGroupModels) : base(Type)
        {
            ProjectId = projectId;
            MineralGroupModels = mineralGroupModels;
        }
    }

    public class OrderByConflictMineralFailure : EditableUsedMineralGroupModelFailure, IProjectSpecific
    {
        public new const string Type = "OrderByConflictMineralFailure";
        public override string ProjectId { get; }
        public override Exception Exception { get; }

        public OrderByConflictMineralFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }
    }
}
