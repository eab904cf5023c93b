/*
 * Moves a set of hyperspectral series into a named mineral group for one classification filter,
 * working on a copy of the borehole's mineral class mappings and publishing the result as
 * messages. Run dispatches Started, then on a background task finds or creates the target legend
 * in the filter's range. It pulls each series' class number out of whichever mapping holds it,
 * inserts those numbers into the target legend and drops any mapping left with no class numbers.
 * The whole copied mapping dictionary is then dispatched as Success, or any exception is
 * dispatched as Failure.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using IXTADOR.Shared.Services.General.Extensions;
    using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Selectors;
    using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;
    using Mitatix.App.Common.General;
    using Mitatix.App.Common.Redux;

    using MvvmCross.Core.ViewModels;

    internal class MoveHyperspectralSeriesToMineralGroup : AsyncAction<AppState>
    {
        /// <summary>
        /// Message type name handed to the base action, shared by no other class here.
        /// </summary>
        public const string Type = "MoveHyperspectralSeriesToMineralGroup";

        private readonly string projectId;

        private readonly string boreholeId;

        private readonly SpectralClassificationFilter filter;

        private readonly List<ProjectHyperspectralSeries> series;

        private readonly MineralGroup mineralGroup;

        /// <summary>
        /// Only stores the arguments; nothing is read from state until Execute runs.
        /// </summary>
        public MoveHyperspectralSeriesToMineralGroup(
            string projectId,
            string boreholeId,
            SpectralClassificationFilter filter,
            List<ProjectHyperspectralSeries> series,
            MineralGroup mineralGroup)
            : base(Type)
        {
            this.projectId = projectId;
            this.boreholeId = boreholeId;
            this.filter = filter;
            this.series = series;
            this.mineralGroup = mineralGroup;
        }

        /// <summary>
        /// Forwards the stored fields to the static Run, so the same work can also be started
        /// without building an action instance.
        /// </summary>
        public override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            return Run(dispatch, getState, cancellationToken, this.projectId, this.boreholeId, this.filter, this.series, this.mineralGroup);
        }

        /// <summary>
        /// Messages go out in a fixed order: Started first, then exactly one of Success or Failure,
        /// except when filter is null.
        /// </summary>
        public static async Task Run(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken, string projectId, string boreholeId, SpectralClassificationFilter filter, List<ProjectHyperspectralSeries> series, MineralGroup mineralGroup)
        {
            // A null filter ends the call before Started is dispatched, so no message at all is
            // sent.
            if (filter == null)
            {
                return;
            }

            try
            {
                // Dispatched before any background work, so reducers can mark this borehole and
                // filter as busy before the result arrives.
                dispatch(new MoveHyperspectralSeriesToMineralGroupStarted(projectId, boreholeId, filter));

                var result = await Task.Run(() =>
                                   {
                                       // The mappings are read from current state when the
                                       // background work runs, not when the action was built, and
                                       // copied, each list and mapping with its class numbers, so
                                       // the move changes only the copy later dispatched as the
                                       // result.
                                       var spectralClassificationMineralsSnapshot =
                                           new SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>(
                                               AppStateSelectors.GetBorehole(getState(), boreholeId)
                                                   .SpectralClassification.EditableMineralClassMappings.Object
                                                   .ToDictionary(x => x.Key, x => new MvxObservableCollection<EditableMineralClassMappingDisplay>(x.Value.Select(CopyMapping))));

                                       // Everything below changes the collection returned for this
                                       // filter, and the method returns the snapshot that was
                                       // passed in.
                                       var classificationMap = SpectralClassificationStateSelectors.GetRange(
                                           spectralClassificationMineralsSnapshot,
                                           filter);

                                       // The target legend is matched by title only. If no legend
                                       // has that title, a new editable legend built from
                                       // mineralGroup is appended so there is somewhere to put the
                                       // moved numbers.
                                       var mineralGroupLegend = classificationMap.FirstOrDefault(x => x.Title == mineralGroup.Title);

                                       if (mineralGroupLegend == null)
                                       {
                                           mineralGroupLegend = mineralGroup.ToDisplay().ToEditableMineral();
                                           classificationMap.Add(mineralGroupLegend);
                                       }

                                       // Class numbers are taken out of their old mappings before
                                       // any are added, so a number that already sat in the target
                                       // legend is removed and then inserted again rather than
                                       // appearing twice.
                                       var selectedClassNumbers = GetAndRemoveClassNumbers(classificationMap, series);

                                       AddAllSelectedClassNumbersToMineralLegend(mineralGroupLegend, selectedClassNumbers);
                                       // Runs after the insert, so a newly created target legend
                                       // survives only if it received numbers. Example: group A
                                       // holds classes 3 and 5, and a series of class 5 is moved
                                       // to B; A keeps 3 and B gains 5. Had A held only 5, A would
                                       // now be empty and removed.
                                       RemoveEmptyClassNamedMineralGroups(classificationMap);

                                       return spectralClassificationMineralsSnapshot;
                                   });

                // Result carries every filter's mappings, not only the entry for this filter.
                dispatch(new MoveHyperspectralSeriesToMineralGroupSuccess(projectId, boreholeId, filter, result));
            }
            catch (Exception exception)
            {
                // Exceptions thrown inside the background task come back through the await and end
                // up here as well.
                dispatch(new MoveHyperspectralSeriesToMineralGroupFailure(projectId, boreholeId, filter, exception));
            }
        }

        /// <summary>
        /// Copies each class number of the source, in source order, into the clone's ClassNumbers.
        /// The move's later Remove and Insert calls act on the clone's list.
        /// </summary>
        internal static EditableMineralClassMappingDisplay CopyMapping(EditableMineralClassMappingDisplay mapping)
        {
            var copy = mapping.CloneByReference();
            foreach (var classNumber in mapping.ClassNumbers)
            {
                copy.ClassNumbers.Add(classNumber);
            }

            return copy;
        }

        /// <summary>
        /// For each series, finds the first mapping whose ClassNumbers contains the series' class,
        /// takes that ClassNumber out and collects it. The returned list follows the order of
        /// series.
        /// </summary>
        [SuppressMessage(
            "StyleCop.CSharp.ReadabilityRules",
            "SA1118:ParameterMustNotSpanMultipleLines",
            Justification = "Reviewed. Suppression is OK here.")]
        private static List<ClassNumber> GetAndRemoveClassNumbers(
            MvxObservableCollection<EditableMineralClassMappingDisplay> classMappings,
            List<ProjectHyperspectralSeries> series)
        {
            var classNumbers = new List<ClassNumber>();

            foreach (var projectHyperspectralSeries in series)
            {
                // Series without an identifier have no class to move and are skipped.
                if (projectHyperspectralSeries.Identifier == null)
                {
                    continue;
                }

                var classMap = classMappings.FirstOrDefault(
                    x => x.ClassNumbers.Any(c => c.Number == projectHyperspectralSeries.Identifier.Class));

                var classNumber = classMap.ClassNumbers.FirstOrDefault(c => c.Number == projectHyperspectralSeries.Identifier.Class);

                classNumbers.Add(classNumber);

                classMap.ClassNumbers.Remove(classNumber);
                // Raised once for each removal so views bound to the mapping's class list refresh.
                classMap.RaisePropertyChanged(() => classMap.ClassNumbers);
            }

            return classNumbers;
        }

        /// <summary>
        /// Drops every mapping whose class number list is empty after the move.
        /// </summary>
        private static void RemoveEmptyClassNamedMineralGroups(MvxObservableCollection<EditableMineralClassMappingDisplay> classificationMappings)
        {
            var mineralsToRemove = new List<EditableMineralClassMappingDisplay>();
            foreach (var mineral in classificationMappings)
            {
                if (ShouldRemoveMineral(mineral))
                {
                    mineralsToRemove.Add(mineral);
                }
            }

            // Removal is done in a second pass because changing the collection while the foreach
            // above enumerates it would throw.
            foreach (var mineral in mineralsToRemove)
            {
                classificationMappings.Remove(mineral);
            }
        }

        private static bool ShouldRemoveMineral(EditableMineralClassMappingDisplay mapping)
        {
            return mapping.ClassNumbers.Count == 0;
        }

        /// <summary>
        /// Inserts each moved number through the shared selector, then raises one change notice for
        /// the legend after all inserts are done.
        /// </summary>
        private static void AddAllSelectedClassNumbersToMineralLegend(EditableMineralClassMappingDisplay mineral, List<ClassNumber> selectedClassNumbers)
        {
            foreach (var selectedClassNumber in selectedClassNumbers)
            {
                SpectralClassificationStateSelectors.Insert(mineral.ClassNumbers, selectedClassNumber);
            }

            mineral.RaisePropertyChanged(() => mineral.ClassNumbers);
        }
    }
}
