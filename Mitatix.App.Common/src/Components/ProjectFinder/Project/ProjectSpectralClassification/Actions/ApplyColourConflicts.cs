/*
 * Finds used mineral groups of a project whose display colours lie close together in RGB space and
 * which share at least one classification identifier, then records each such pair on the group's
 * Conflicts list, grouped by borehole. ApplyColourConflicts.Execute reads the editable used
 * mineral groups from the store and runs AssignConflict on a thread pool thread. It dispatches a
 * Started message first, then either Success or Failure. AssignConflict changes the group models
 * it is given in place, so the Success message carries only the project id.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using IXTADOR.Shared.Services.General.Colour;
    using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
    using Messages = Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
    using Redux;
    using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;

    /// <summary>
    /// The AsyncAction that marks the used mineral groups of a project whose colours are too close to each other.
    /// </summary>
    internal class ApplyColourConflicts : AsyncAction<AppState>
    {
        public const string Type = "ApplyColourConflicts";

        private readonly string projectId;

        /// <summary>
        /// A command that records colour conflicts between mineral groups used by the same classes.
        /// </summary>
        /// <param name="projectId"> The id of the project to operate on. </param>
        public ApplyColourConflicts(string projectId) : base(Type)
        {
            this.projectId = projectId;
        }

        /// <inheritdoc />
        public override async Task Execute(System.Action<Redux.Message> dispatch,
                                                           System.Func<AppState> getState,
                                                           System.Threading.CancellationToken cancellationToken)
        {
            // Dispatched before the try block, so listeners see Started ahead of the Success or
            // Failure that follows.
            dispatch(new ApplyColourConflictsStarted(this.projectId));

            try
            {
                var state = getState();
                var currentProjectMineralGroups = state.MineralState.Minerals;
                var mineralGroups = state.MineralState.MineralGroups;

                // Any exception from this lookup or from AssignConflict is caught below and
                // reported as ApplyColourConflictsFailure instead of escaping Execute.
                var projectState = AppStateSelectors.GetProject(state, this.projectId);

                var usedMinerals = projectState.SpectralClassification.EditableUsedMineralGroups.Object;
                // The comparison is quadratic in the number of groups and in their identifier
                // counts, so it runs off the calling thread on group objects that are shared with
                // the store.
                await Task.Run(() => AssignConflict(usedMinerals, projectState));

                dispatch(new ApplyColourConflictsSuccess(this.projectId));
            }
            catch (Exception ex)
            {
                dispatch(new ApplyColourConflictsFailure(this.projectId, ex));
            }

        }

        /// <summary>
        /// Both directions of every pair are visited, so when groups A and B clash, B is listed in
        /// A's conflicts and A is listed in B's.
        /// </summary>
        private static void AssignConflict(IEnumerable<EditableUsedMineralGroupModel> minerals, ProjectState projectState)
        {
            var boreholes = projectState.Boreholes;

            foreach (var mineral in minerals)
            {
                // Groups without a UsedBy list keep whatever Conflicts they already had; every
                // other group has its Conflicts replaced below, possibly with an empty list.
                if (mineral.UsedBy == null) continue;

                var conflictingMinerals = new List<MineralConflictModel>();

                foreach (var otherMineral in minerals)
                {
                    if (ReferenceEquals(mineral, otherMineral)) continue;
                    if (otherMineral.UsedBy == null) continue;

                    if (IsClose(mineral, otherMineral))
                    {
                        var conflict = new MineralConflictModel();

                        conflict.Title = otherMineral.Title;
                        conflict.Colour = otherMineral.Colour;

                        var conflictIdentifiers = new List<ConflictIdentifierModel>();

                        foreach (var identifier in mineral.UsedBy)
                        {
                            foreach (var otherIdentifier in otherMineral.UsedBy)
                            {
                                // An overlap is any pair of identifiers that AreSame matches, and
                                // the identifier from this group, not the other one, is the one
                                // recorded.
                                if (identifier.AreSame(otherIdentifier))
                                {
                                    var boreholeId = identifier.BoreholeId;
                                    var conflictIdentifier = conflictIdentifiers.FirstOrDefault(
                                        v => v.BoreholeId == boreholeId);
                                    // One entry per borehole is created lazily; overlaps in
                                    // boreholes missing from projectState.Boreholes get no entry
                                    // and are dropped, and a borehole present with a null value is
                                    // named "Unknown " followed by its id.
                                    if (conflictIdentifier == null && boreholes.ContainsKey(boreholeId))
                                    {
                                        var borehole = boreholes[boreholeId];
                                        conflictIdentifier = new ConflictIdentifierModel()
                                        {
                                            BoreholeId = boreholeId,
                                            BoreholeName = borehole?.Name ?? $"Unknown {boreholeId}",
                                            Conflicts = new List<IXTADOR.Shared.Services.Mineral.DataTransferObjects.ClassificationIdentifier>()
                                        };
                                        conflictIdentifiers.Add(conflictIdentifier);
                                    }

                                    if (conflictIdentifier != null)
                                    {
                                        conflictIdentifier.Conflicts.Add(identifier);
                                    }
                                }
                            }
                        }

                        // A close colour alone is not a conflict: the other group is listed only
                        // when at least one overlap landed in a known borehole.
                        if (conflictIdentifiers.Count > 0)
                        {
                            conflict.Identifiers = conflictIdentifiers.OrderBy(id => id.BoreholeName).ToList();
                            conflictingMinerals.Add(conflict);
                        }
                    }
                }
                mineral.Conflicts = conflictingMinerals.OrderBy(v => v.Title).ToList();
            }
        }

        /// <summary>
        /// The test is strictly less than, so a pair at exactly HaveColour.CloseColourSquared does
        /// not count as close.
        /// </summary>
        private static bool IsClose(EditableUsedMineralGroupModel x, EditableUsedMineralGroupModel y)
        {
            return DistanceSqr(x, y) < HaveColour.CloseColourSquared;
        }

        /// <summary>
        /// Squared Euclidean RGB distance, which avoids a square root; for example, (200,100,50)
        /// against (203,96,50) gives 9 + 16 + 0 = 25.
        /// </summary>
        private static int DistanceSqr(EditableUsedMineralGroupModel x, EditableUsedMineralGroupModel y)
        {
            return (x.Colour.R - y.Colour.R) * (x.Colour.R - y.Colour.R) +
                (x.Colour.G - y.Colour.G) * (x.Colour.G - y.Colour.G) +
                (x.Colour.B - y.Colour.B) * (x.Colour.B - y.Colour.B);
        }
    }

    public class ApplyColourConflictsStarted : EditableUsedMineralGroupModelStarted, Messages.IProjectSpecific
    {
        public const string Type = "ApplyColourConflictsStarted";

        public ApplyColourConflictsStarted(string projectId) : base("ApplyColourConflictsStarted")
        {
            this.ProjectId = projectId;
        }

        /// <inheritdoc />
        public override string ProjectId { get; }
    }

    /// <summary>
    /// Unlike the Started and Failure messages, this one derives directly from Redux.Message and
    /// holds ProjectId as a plain property.
    /// </summary>
    public class ApplyColourConflictsSuccess : Redux.Message, Messages.IProjectSpecific
    {
        public const string Type = "ApplyColourConflictsSuccess";
        public string ProjectId { get; }

        public ApplyColourConflictsSuccess(string projectId) : base("ApplyColourConflictsSuccess")
        {
            this.ProjectId = projectId;
        }
    }

    public class ApplyColourConflictsFailure : EditableUsedMineralGroupModelFailure, Messages.IProjectSpecific
    {
        public const string Type = "ApplyColourConflictsFailure";

        public ApplyColourConflictsFailure(string projectId, Exception exception) : base("ApplyColourConflictsFailure")
        {
            this.ProjectId = projectId;
            this.Exception = exception;
        }

        /// <inheritdoc />
        public override string ProjectId { get; }

        /// <inheritdoc />
        public override Exception Exception { get; }
    }
}
