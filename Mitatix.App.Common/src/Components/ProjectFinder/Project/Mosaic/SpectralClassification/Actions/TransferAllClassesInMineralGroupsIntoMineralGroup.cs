/*
 * Moves every class held by a chosen set of mineral groups into one target mineral group, inside a
 * borehole's spectral classification mappings for one filter. It works on a copy of the app state
 * and reports the outcome as messages. Execute passes the action's stored arguments to the static
 * Run. Run dispatches a Started message, rebuilds the mappings on a background task, then
 * dispatches either a Success message carrying the edited copy or a Failure message carrying the
 * exception. The three message classes at the end only hold the ids and that result or exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using JetBrains.Annotations;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.General;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    internal class TransferAllClassesInMineralGroupsIntoMineralGroup
    : AsyncAction<AppState>
    {
        /// <summary>
        /// Hides the base Type constant and is passed to the base constructor, so this string
        /// identifies the action.
        /// </summary>
        public new const string Type = "TransferAllClassesInMineralGroupsIntoMineralGroup";
        
        private readonly string projectId;
        private readonly string boreholeId;
        /// <summary>
        /// Sources and target are matched to existing mappings by Title only, not by reference.
        /// </summary>
        [NotNull] private readonly IEnumerable<MineralGroup> fromMineralGroups;
        [NotNull] private readonly MineralGroup toMineralGroup;

        [NotNull] private readonly SpectralClassificationFilter filter;

        public TransferAllClassesInMineralGroupsIntoMineralGroup(
            string projectId,
            string boreholeId,
            [NotNull] IEnumerable<MineralGroup> fromMineralGroups, 
            [NotNull] MineralGroup toMineralGroup, 
            [NotNull] SpectralClassificationFilter filter)
            : base(Type)
        {
            this.projectId = projectId;
            this.boreholeId = boreholeId;
            this.fromMineralGroups = fromMineralGroups;
            this.toMineralGroup = toMineralGroup;
            this.filter = filter;
        }

        /// <summary>
        /// All the work lives in the static Run, so it can also be called directly without building
        /// an action instance.
        /// </summary>
        public override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            return Run(dispatch, getState, cancellationToken, projectId, boreholeId, fromMineralGroups, toMineralGroup,
                filter);
        }

        /// <summary>
        /// reason for doing SafeDictionary is to make a copy so we can move a threshold in between classes without
        /// having to reselect a mineral srum
        /// </summary>
        public static async Task Run(Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken, string projectId,
            string boreholeId, IEnumerable<MineralGroup> fromMineralGroups, MineralGroup toMineralGroup,
            SpectralClassificationFilter filter)
        {
            // Started goes out before any work, so listeners see it even when the work later
            // fails.
            dispatch(new TransferAllClassesInMineralGroupsIntoMineralGroupStarted(projectId, boreholeId));
            try
            {
                // getState is read inside the background task, so the copied mappings are those
                // current when the task runs, not when Run was called. A token cancelled before
                // the task starts makes this await throw, and the catch turns that into a Failure
                // message.
                var result = await Task.Run(delegate
                {
                    // Built from the current borehole's mappings, each list and mapping copied, so
                    // edits land in the copy handed to Success.
                    SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>> list = 
                        new SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>
                        (
                        AppStateSelectors
                            .GetBorehole(getState(), boreholeId)
                            .SpectralClassification
                            .EditableMineralClassMappings
                            .Object
                            .ToDictionary(x => x.Key, x => new MvxObservableCollection<EditableMineralClassMappingDisplay>(x.Value.Select(MoveHyperspectralSeriesToMineralGroup.CopyMapping)))
                    );
                    // When the filter has no entry, the untouched copy is returned and Success is
                    // still dispatched.
                    if (list.TryGetValue(filter, out var editableMineralClassMappingDisplays))
                    {
                        // toAssign is the the new mineral
                        // if we can find one that already exists (same name), we will assign it to that one
                        var toAssign = editableMineralClassMappingDisplays.FirstOrDefault(x => x.Title == toMineralGroup.Title);

                        // Set only when the target is freshly built below, because it still has to
                        // be added to the list.
                        bool newMineralContainsClasses = false;
                        if (toAssign == null)
                        {
                            // No mapping has the target's title yet, so one is built from
                            // toMineralGroup and kept aside until classes are known.
                            toAssign = toMineralGroup.ToDisplay().ToEditableMineral();
                            // we expect this to be true, and means we need to add it to the list at the end
                            newMineralContainsClasses = true;
                        }

                        // all the classes in all the groups we are wanting to move to the new mineral
                        List<ClassNumber> classNumbers = new List<ClassNumber>();
                        // For example, sources A holding classes 1 and 2 and B holding 3, with no
                        // mapping titled C, end with A and B removed and a new C holding 1, 2 and
                        // 3.
                        foreach (var fromMineralGroup in fromMineralGroups)
                        {
                            EditableMineralClassMappingDisplay groupToRemove = editableMineralClassMappingDisplays.FirstOrDefault(x => x.Title == fromMineralGroup.Title);
                            // Skipping the target itself keeps a target that is also listed as a
                            // source from being emptied and removed; source titles with no mapping
                            // are ignored.
                            if (groupToRemove != null && toAssign != groupToRemove)
                            {
                                foreach (ClassNumber classNumber in groupToRemove.ClassNumbers)
                                {
                                    classNumbers.Add(classNumber);
                                }
                                editableMineralClassMappingDisplays.Remove(groupToRemove);
                            }
                        }

                        // Classes are added to the target only after every source group has been
                        // taken out of the list.
                        foreach (ClassNumber classNumber in classNumbers)
                        {
                            toAssign.ClassNumbers.Add(classNumber);
                        }
                        // A newly built target that received no classes, for instance because no
                        // source title matched, is not added, so no empty group appears.
                        if (newMineralContainsClasses && toAssign.ClassNumbers.Count > 0)
                        {
                            editableMineralClassMappingDisplays.Add(toAssign);
                        }

                        // Notifies bindings on the copy's target that its class list changed; this
                        // runs even when no class was moved.
                        toAssign.RaisePropertyChanged(() => toAssign.ClassNumbers);
                        
                    }

                    return list;
                }, cancellationToken);

                // The result replaces the mappings only through whoever handles this message; app
                // state was never modified in place.
                dispatch(
                    new TransferAllClassesInMineralGroupsIntoMineralGroupSuccess(
                        projectId, boreholeId, result));
            }
            catch (Exception exception)
            {
                // Any exception, cancellation included, ends here as a Failure message and is not
                // rethrown, so the returned task completes normally.
                dispatch(
                    new TransferAllClassesInMineralGroupsIntoMineralGroupFailure(
                        projectId, boreholeId, exception));
            }
        }
    }

    /// <summary>
    /// Carries the whole edited copy of the borehole's mappings for every filter, not just the
    /// filter that changed.
    /// </summary>
    public class TransferAllClassesInMineralGroupsIntoMineralGroupSuccess
        : Message, Mosaic.Messages.IBoreholeSpecific, ProjectFinder.Project.Messages.IProjectSpecific
    {
        public new const string Type = "TransferAllClassesInMineralGroupsIntoMineralGroupSuccess";

        public TransferAllClassesInMineralGroupsIntoMineralGroupSuccess(string projectId, string boreholeId, [NotNull] SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>> result)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Result = result;
        }

        [NotNull] public SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>> Result { get; }

        public string BoreholeId { get; }

        public string ProjectId { get; }
    }

    /// <summary>
    /// Marks the start of a transfer for one borehole; it carries no data beyond the ids.
    /// </summary>
    public class TransferAllClassesInMineralGroupsIntoMineralGroupStarted
        : Message, Mosaic.Messages.IBoreholeSpecific
    {
        public new const string Type = "TransferAllClassesInMineralGroupsIntoMineralGroupStarted";

        public TransferAllClassesInMineralGroupsIntoMineralGroupStarted(string projectId, string boreholeId)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }

        public string BoreholeId { get; }
    }

    /// <summary>
    /// Carries the exception caught in Run so handlers can report why the transfer did not happen.
    /// </summary>
    public class TransferAllClassesInMineralGroupsIntoMineralGroupFailure
        : Message,  Mosaic.Messages.IBoreholeSpecific
    {
        public new const string Type = "TransferAllClassesInMineralGroupsIntoMineralGroupFailure";

        public TransferAllClassesInMineralGroupsIntoMineralGroupFailure(string projectId, string boreholeId,
            Exception exception)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
        }

        public Exception Exception { get; }

        public string ProjectId { get; }

        public string BoreholeId { get; }
    }
}
