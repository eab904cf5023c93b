/*
 * Turns a flat list of classification mappings into display models for the spectral classification
 * editor, keyed by sensor and classification group. Execute hands its constructor arguments to
 * Run. Run dispatches a Started message, reads the project's spectral edit permission from the
 * current state, builds the result with Create on a thread-pool task, then dispatches a Success
 * message with the result or a Failure message with the exception. Create groups the mappings and
 * passes each group to GetEditableMineralClassMappings, which gives each class number to one
 * mineral entry and a rainbow colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.General;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    internal class CreateEditableMineralClassMappings : AsyncAction<AppState>
    {
        /// <summary>
        /// Passed to the base constructor as this action's type name.
        /// </summary>
        public const string Type = "CreateEditableMineralClassMappings";

        private readonly string boreholeId;
        private readonly string projectId;

        /// <summary>
        /// Create reads this list but never adds to or removes from it.
        /// </summary>
        private readonly List<ClassificationMapping> classifications;

        public CreateEditableMineralClassMappings(string projectId, string boreholeId,
            List<ClassificationMapping> classifications) : base(Type)
        {
            this.boreholeId = boreholeId;
            this.classifications = classifications;
            this.projectId = projectId;
        }

        public override Task Execute(Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            return Run(dispatch, getState, cancellationToken, projectId, boreholeId, classifications);
        }

        /// <summary>
        /// Run on separate thread
        /// </summary>
        public static async Task Run(Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken, string projectId, string boreholeId, List<ClassificationMapping> classifications)
        {
            // Started is dispatched before the try block, so listeners see it before the Success
            // or Failure that follows.
            dispatch(new CreateEditableMineralClassMappingsStarted(projectId, boreholeId));

            try
            {
                // The project lookup and permission read sit inside the try, so an exception
                // raised here also ends as a Failure message instead of escaping Run.
                var project = AppStateSelectors.GetProject(getState(), projectId);
                var hasSpectralEditorRole = project.PermissionSet.CanEditSpectralClassification;

                // Create runs on the thread pool and Run resumes after it. An exception thrown
                // inside Create surfaces at this await and is caught below.
                var editableMineralClassMappings = await Task.Run(() =>
                {
                    return Create(classifications, hasSpectralEditorRole);
                });

                dispatch(new CreateEditableMineralClassMappingsSuccess(projectId, boreholeId, editableMineralClassMappings));
            }
            catch (Exception ex)
            {
                dispatch(new CreateEditableMineralClassMappingsFailure(projectId, boreholeId, ex));
            }
        }

        /// <summary>
        /// Builds one entry per distinct sensor and classification group pair. Sensors are visited
        /// by their hyperspectral index, and groups within a sensor by descending DISPLAYRANK.
        /// Empty input yields an empty dictionary.
        /// </summary>
        public static SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>> Create(
            List<ClassificationMapping> classificationMappings, bool hasSpectralEditorRole)
        {
            var editableMineralClassMappingList =
                new SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>();

            foreach (var sensorId in classificationMappings.Select(x => x.SensorId).Distinct().OrderBy(x => x.GetHyperSpectralIndex()))
            {
                // Deferred query: each later enumeration filters the whole input again.
                var filteredClassifications = classificationMappings.Where(x => x.SensorId == sensorId);

                foreach (var classificationGroup in filteredClassifications
                    .Select(x => x.ClassificationGroup)
                    .Distinct()
                    .OrderByDescending(x => x.DISPLAYRANK)
                    .ToList())
                {
                    var filteredMineralClassMappings =
                        filteredClassifications.Where(x => x.ClassificationGroup == classificationGroup);

                    var editableMineralClassMappings = GetEditableMineralClassMappings(filteredMineralClassMappings, hasSpectralEditorRole);

                    var key = new SpectralClassificationFilter(sensorId, classificationGroup);

                    // The key's edited flag comes from the first mapping of the group only; other
                    // mappings in that group are not consulted.
                    var firstClassificationMapping = filteredMineralClassMappings.FirstOrDefault();
                    if (firstClassificationMapping != null)
                    {
                        key.IsEdited = firstClassificationMapping.ClassificationEdited;
                    }

                    editableMineralClassMappingList[key] = editableMineralClassMappings;
                }
            }

            return editableMineralClassMappingList;
        }

        /// <summary>
        /// Merges the mineral entries of every mapping in one group by Title. A title that appears
        /// in several mappings, or under several class numbers, becomes one display entry holding
        /// all its numbers.
        /// </summary>
        private static MvxObservableCollection<EditableMineralClassMappingDisplay> GetEditableMineralClassMappings(
            IEnumerable<ClassificationMapping> filteredMinerals, bool hasSpectralEditorRole)
        {
            var mineralClassMappings = new List<EditableMineralClassMappingDisplay>();

            foreach (var classification in filteredMinerals)
            {
                // Mappings with no mineral entries add nothing.
                if (classification.MineralGroup.Length <= 0) continue;

                // Highest class number across the entries. For example, ClassNumber sets {1,3} and
                // {2} give 3. An empty set counts as 0, so if every set is empty the loop below
                // never runs.
                var max = classification.MineralGroup.Select(x => x.ClassNumber).Max(x => x.Max(i => (int?)i).GetValueOrDefault());
                // Number n takes colours[n - 1], so numbers 1 to 3 use the first three colours.
                var colours = ColourRanges.ColoursFromRange(max, ColourRanges.RainbowColourSpectrum).ToArray();

                // Entries for which IsClass is true sort under a long run of 'z', which puts them
                // after titled minerals. In the search below, a named mineral therefore claims a
                // class number before a class entry listing the same number.
                var minerals = classification.MineralGroup.OrderBy(OrderByMineralPriority).ToList();

                for (var classNumber = 1; classNumber <= max; classNumber++)
                {
                    // Each class number goes to at most one entry: the first in priority order
                    // whose ClassNumber contains it. Numbers that no entry lists are skipped.
                    var mineralClassMapping = minerals.FirstOrDefault(x => x.ClassNumber.Contains(classNumber));

                    if (mineralClassMapping == null) continue;

                    // The Title lookup spans every mapping processed so far in this group, which
                    // is what merges duplicates.
                    var editableMineralClass =
                        mineralClassMappings.FirstOrDefault(x => x.Title == mineralClassMapping.Title);

                    if (editableMineralClass == null)
                    {
                        editableMineralClass = mineralClassMapping.ToEditable();
                        // Only users with the spectral edit permission get expandable entries.
                        editableMineralClass.CanExpand = hasSpectralEditorRole;
                        mineralClassMappings.Add(editableMineralClass);
                    }

                    var colour = colours[classNumber - 1];

                    editableMineralClass.ClassNumbers.Add(new ClassNumber
                    {
                        Number = classNumber,
                        Colour = colour
                    });
                    // Raised after each added number so bound views refresh this entry's
                    // ClassNumbers.
                    editableMineralClass.RaisePropertyChanged(() => editableMineralClass.ClassNumbers);
                }
            }

            var orderedList = new MvxObservableCollection<EditableMineralClassMappingDisplay>();

            // Entries for which IsClass is true get the key "A", so they sort ahead of titles that
            // start later in the alphabet; the rest sort by Title.
            foreach (var editableMineralClassMapping in mineralClassMappings.OrderBy(MineralGroupNameOrder))
            {
                orderedList.Add(editableMineralClassMapping);
            }

            return orderedList;
        }

        private static object MineralGroupNameOrder(EditableMineralClassMappingDisplay arg)
        {
            if (arg.IsClass())
            {
                return "A";
            }

            return arg.Title;
        }

        private static string OrderByMineralPriority(MineralClassMapping arg)
        {
            if (arg.IsClass())
            {
                return "zzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzzz";
            }

            return arg.Title;
        }
    }
}
