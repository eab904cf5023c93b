/*
 * Sorts a project's editable used mineral groups so that locked and unlocked groups are separated,
 * following the same pattern as the conflict ordering. Execute dispatches a started message,
 * copies the groups from current state into a new list on a worker task, sorts it with
 * OrderByLockedComparer and dispatches a success message carrying that list. Any exception,
 * including a failed project lookup, becomes a failure message with the project id.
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
    public class OrderByLockedMineral : AsyncAction<AppState>
    {
        public new const string Type = "OrderByLockedMineral";

        private readonly string _projectId;
        private readonly bool _ascending;

        public OrderByLockedMineral(string projectId, bool ascending) : base(Type)
        {
            _projectId = projectId;
            _ascending = ascending;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new OrderByLockedMineralStarted(_projectId));

                // The work runs through Task.Run; an exception inside it is rethrown at the await
                // and caught below.
                var mineralGroupDataModels = await Task.Run(() =>
                {
                    // The copy made by ToList is what gets sorted, so the state's collection keeps
                    // its order.
                    var list = getState()
                        .GetProject(_projectId)
                        .SpectralClassification
                        .EditableUsedMineralGroups
                        .Object
                        .ToList();

                    var comparer = new OrderByLockedComparer(_ascending);

                    list.Sort(comparer);

                    return list;
                });

                dispatch(new OrderByLockedMineralSuccess(_projectId, mineralGroupDataModels));
            }
            catch (Exception e)
            {
                dispatch(new OrderByLockedMineralFailure(_projectId, e));
            }
        }
    }

    public class OrderByLockedComparer : IComparer<EditableUsedMineralGroupModel>
    {
        private readonly bool _ascending;

        public OrderByLockedComparer(bool ascending)
        {
            _ascending = ascending;
        }

        /// <summary>
        /// Ascending puts unlocked groups before locked ones, and descending puts locked groups
        /// first. For example, when ascending with x locked and y unlocked, the result is 1, so x
        /// moves after y.
        /// </summary>
        public int Compare(EditableUsedMineralGroupModel x, EditableUsedMineralGroupModel y)
        {
            if (_ascending)
            {
                if (x.Locked && !y.Locked)
                    return 1;

                if (!x.Locked && y.Locked)
                    return -1;
            }
            else
            {
                if (x.Locked && !y.Locked)
                    return -1;

                if (!x.Locked && y.Locked)
                    return 1;
            }

            // Two groups with the same lock state compare equal. Because List.Sort is not stable,
            // their earlier relative order is not guaranteed to survive.
            return 0;
        }
    }

    public class OrderByLockedMineralStarted : EditableUsedMineralGroupModelStarted, IProjectSpecific
    {
        public new const string Type = "OrderByLockedMineralStarted";

        public override string ProjectId { get; }

        public OrderByLockedMineralStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }

    public class OrderByLockedMineralSuccess : EditableUsedMineralGroupModelSuccess, IProjectSpecific
    {
        public new const string Type = "OrderByLockedMineralSuccess";

        public override string ProjectId { get; }
        public override List<EditableUsedMineralGroupModel> MineralGroupModels { get; }

        public OrderByLockedMineralSuccess(string projectId, List<EditableUsedMineralGroupModel> mineralGroupModels) : base(Type)
        {
            ProjectId = projectId;
            MineralGroupModels = mineralGroupModels;
        }
    }

    public class OrderByLockedMineralFailure : EditableUsedMineralGroupModelFailure, IProjectSpecific
    {
        /// <summary>
        /// Each message class hides the base Type with its own constant and passes it to the base
        /// constructor.
        /// </summary>
        public new const string Type = "OrderByLockedMineralFailure";
        public override string ProjectId { get; }
        public override Exception Exception { get; }

        public OrderByLockedMineralFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }
    }
}
