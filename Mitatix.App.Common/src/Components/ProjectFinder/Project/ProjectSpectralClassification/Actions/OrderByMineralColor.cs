/*
 * Execute runs in a fixed order. It dispatches Started, then reads the project's groups and sorts
 * them on a worker thread, then dispatches Success with the new list, or Failure with whatever
 * exception escaped. The sorted list is a separate copy, so the collection held in state is not
 * reordered here. The three message classes each carry the project id and derive from the shared
 * editable-mineral-group message bases.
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
    /// Sorts a copy of the project's editable mineral groups by colour (red, then green, then
    /// blue) and reports the result through Started, Success or Failure messages.
    /// </summary>
    public class OrderByMineralColor : AsyncAction<AppState>
    {
        public const string Type = "OrderByMineralColor";

        private readonly string _projectId;
        private readonly bool _ascending;

        public OrderByMineralColor(string projectId, bool ascending) : base(Type)
        {
            _projectId = projectId;
            _ascending = ascending;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new OrderByMineralColorStarted(_projectId));

                var mineralGroupDataModels = await Task.Run(() =>
                {
                    // State is read inside the task, when it runs. If GetProject finds nothing,
                    // the null access throws and ends as Failure.
                    var list = getState()
                        .GetProject(_projectId)
                        .SpectralClassification
                        .EditableUsedMineralGroups
                        .Object
                        .ToList();

                    // Descending order swaps the arguments instead of negating the result.
                    // List.Sort is not stable, so groups with equal keys may trade places.
                    list.Sort((x, y) => _ascending
                        ? RgbKey(x).CompareTo(RgbKey(y))
                        : RgbKey(y).CompareTo(RgbKey(x)));

                    return list;
                });

                dispatch(new OrderByMineralColorSuccess(_projectId, mineralGroupDataModels));
            }
            catch (Exception e)
            {
                dispatch(new OrderByMineralColorFailure(_projectId, e));
            }
        }

        /// <summary>
        /// Packs red into the high bits, then green, then blue, so red decides first. With
        /// components in 0..255, R=255, G=128, B=0 gives 16711680 + 32768 + 0 = 16744448. A missing
        /// colour gets -1, which is below every real key, so it sorts first ascending and last
        /// descending.
        /// </summary>
        private static int RgbKey(EditableUsedMineralGroupModel group)
        {
            return group.Colour == null ? -1 : (group.Colour.R << 16) | (group.Colour.G << 8) | group.Colour.B;
        }
    }

    public class OrderByMineralColorStarted : EditableUsedMineralGroupModelStarted, IProjectSpecific
    {
        public const string Type = "OrderByMineralColorStarted";

        public override string ProjectId { get; }

        public OrderByMineralColorStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }

    public class OrderByMineralColorSuccess : EditableUsedMineralGroupModelSuccess, IProjectSpecific
    {
        public const string Type = "OrderByMineralColorSuccess";

        public override string ProjectId { get; }
        public override List<EditableUsedMineralGroupModel> MineralGroupModels { get; }

        public OrderByMineralColorSuccess(string projectId, List<EditableUsedMineralGroupModel> mineralGroupModels) : base(Type)
        {
            ProjectId = projectId;
            MineralGroupModels = mineralGroupModels;
        }
    }

    public class OrderByMineralColorFailure : EditableUsedMineralGroupModelFailure, IProjectSpecific
    {
        public const string Type = "OrderByMineralColorFailure";

        public override string ProjectId { get; }
        public override Exception Exception { get; }

        public OrderByMineralColorFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }
    }
}
