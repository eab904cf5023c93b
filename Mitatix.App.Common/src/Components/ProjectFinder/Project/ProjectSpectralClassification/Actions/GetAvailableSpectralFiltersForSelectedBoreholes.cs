/*
 * Works out which spectral classification filters the boreholes currently selected in a project's
 * spectral classification view have in common use, and reports them through dispatched messages.
 * Execute dispatches a Started message, then builds the filter map off the calling thread from the
 * project's state. It ends with exactly one of Done, Success or Failure. The chain of AreEqual
 * overloads compares the new map with the map already held in state, level by level. When nothing
 * differs and no refresh is forced, Done is sent in place of Success, so a listener that only
 * reacts to Success leaves the stored map as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{

    // -------------------------------------------------------------------------
    // Action
    // -------------------------------------------------------------------------

    public class GetAvailableSpectralFiltersForSelectedBoreholes : AsyncAction<AppState>
    {

        // ---------------------------------------------------------------------
        // Constants
        // ---------------------------------------------------------------------

        public new const string Type = "GetAvailableSpectralFiltersForSelectedBoreholes";


        // ---------------------------------------------------------------------
        // Fields
        // ---------------------------------------------------------------------

        private readonly string _projectId;
        /// <summary>
        /// When true, the new map is reported as Success even if it equals the stored one, skipping
        /// the comparison in GetAvailableFilters.
        /// </summary>
        private readonly bool force;


        // ---------------------------------------------------------------------
        // Constructors
        // ---------------------------------------------------------------------

        public GetAvailableSpectralFiltersForSelectedBoreholes(string projectId, bool force = false) : base(Type)
        {
            _projectId = projectId;
            this.force = force;
        }


        // ---------------------------------------------------------------------
        // Public methods
        // ---------------------------------------------------------------------

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                // Started goes out before any work, so it is sent even when the later steps throw
                // and Failure follows.
                dispatch(new GetAvailableSpectralFiltersForSelectedBoreholesStarted(_projectId));

                Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel> result = await Task.Run(() =>
                {
                    getState();
                    // The project is looked up inside Task.Run, so the state read is whatever
                    // getState returns when the worker runs, not when Execute was entered.
                    ProjectState projectState = AppStateSelectors.GetProject(getState(), _projectId);
                    return GetAvailableFilters(projectState, force, dispatch);
                });

                // A null result is the "unchanged" signal from GetAvailableFilters, not an error;
                // errors reach the catch block instead.
                if (result == null)
                {
                    dispatch(new GetAvailableSpectralFiltersForSelectedBoreholesDone(_projectId));
                }
                else
                {
                    dispatch(new GetAvailableSpectralFiltersForSelectedBoreholesSuccess(_projectId, result));
                }
            }
            catch (Exception exception)
            {
                // Any exception from the lookup, the model building or a dispatch inside the try
                // ends here as a Failure carrying that exception.
                dispatch(new GetAvailableSpectralFiltersForSelectedBoreholesFailure(_projectId, exception));
            }
        }

        /// <summary>
        /// Returns a map from each filter found on any selected borehole to a mapping model built
        /// from only the boreholes carrying that filter, or null when force is false and the map
        /// equals the stored AvailableSpectralFilters.
        /// </summary>
        private static Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel> GetAvailableFilters(ProjectState projectState, bool force, Action<Message> dispatch)
        {
            var boreholeStates = projectState.Boreholes.Values;

            var spectralClassificationState = projectState.SpectralClassification;
            var selectedBoreholeClasses = spectralClassificationState.SelectedBoreholes.Object;

            // Keeps the project's boreholes whose _id matches the BoreholeId of some selected
            // entry. This is a deferred LINQ query, so it is evaluated again each time it is
            // enumerated below.
            var state = boreholeStates.Where(x => selectedBoreholeClasses.Any(y => y.BoreholeId == x._id)); ;

            Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel> availableFilters =
                new Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel>();

            var allFilters = new List<SpectralClassificationFilter>();
            foreach (var borehole in state)
            {
                // The null-conditional with "== true" skips boreholes whose mapping object is null
                // as well as those with an empty mapping.
                if (borehole.SpectralClassification.EditableMineralClassMappings.Object?.Any() == true)
                    allFilters.AddRange(borehole.SpectralClassification.EditableMineralClassMappings.Object?.Keys);
            }

            // Distinct keeps one copy of a filter that several boreholes share, which also keeps
            // the Add below from meeting a duplicate key. For example, boreholes with keys {A,B}
            // and {B} give allFilters A,B,B and loop over A,B.
            foreach (var filter in allFilters.Distinct().ToList())
            {
                // For filter B in that example both boreholes are picked; for A only the first.
                // The model for each filter is built from exactly the boreholes that list it.
                var boreholesWithSelectedFilter = 
                    state.Where(x => x.SpectralClassification.EditableMineralClassMappings.Object?.Keys.Contains(filter) ?? false).ToList();
                var mappingModel = ProjectClassificationMappingModel.ToModel(projectState, boreholesWithSelectedFilter, filter, dispatch);
                
                availableFilters.Add(filter, mappingModel);

            }

            // The comparison runs only when force is false, and AreEqual returns false for a null
            // stored map, so the first computation is always reported as a result.
            if (!force && AreEqual(spectralClassificationState.AvailableSpectralFilters.Object, availableFilters))
                return null;

            return availableFilters;
        }

        /// <summary>
        /// Two maps are equal when they have the same number of filters and every stored filter is
        /// present in the new map with an equal mapping model. The matching count means no extra
        /// new key can go unnoticed.
        /// </summary>
        private static bool AreEqual(
            Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel> oldD,
            Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel> newD)
        {
            if (oldD == null)
                return false;

            if (oldD.Count != newD.Count)
                return false;

            foreach (var filter in oldD.Keys)
            {
                // Example: stored {A,B} and new {A,C} pass the count check, but B is not found
                // here, so the maps differ.
                if (newD.TryGetValue(filter, out var newClassifications))
                {
                    if (!AreEqual(oldD[filter], newClassifications))
                        return false;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Mineral groups are compared by position, so the same groups in a different order count
        /// as a change.
        /// </summary>
        private static bool AreEqual(
            ProjectClassificationMappingModel oldMapping,
            ProjectClassificationMappingModel newMapping)
        {
            if (oldMapping.MineralGroups.Count != newMapping.MineralGroups.Count)
                return false;

            for (int i = 0; i < oldMapping.MineralGroups.Count; i++)
            {
                // Titles are checked first as a quick difference before the group's mappings are
                // compared.
                if (oldMapping.MineralGroups[i].Title != newMapping.MineralGroups[i].Title)
                    return false;

                if (!AreEqual(oldMapping.MineralGroups[i], newMapping.MineralGroups[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Registered mappings are compared pairwise by index after the counts match.
        /// </summary>
        private static bool AreEqual(
            MineralGroupDisplayModel oldMapping,
            MineralGroupDisplayModel newMapping)
        {
            if (oldMapping.RegisteredMineralMapping.Count != newMapping.RegisteredMineralMapping.Count)
                return false;

            for (int i = 0; i < oldMapping.RegisteredMineralMapping.Count; i++)
            {
                if (!AreEqual(oldMapping.RegisteredMineralMapping[i], newMapping.RegisteredMineralMapping[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only the class numbers, in order, decide equality here; any other members of the display
        /// model are not compared.
        /// </summary>
        private static bool AreEqual(
            EditableMineralClassMappingDisplay oldMapping,
            EditableMineralClassMappingDisplay newMapping)
        {
            if (oldMapping.ClassNumbers.Count != newMapping.ClassNumbers.Count)
                return false;

            for (int i = 0; i < oldMapping.ClassNumbers.Count; i++)
            {
                // Example: numbers [3,5] against [5,3] have equal counts but differ at index 0, so
                // the mappings count as different.
                if (oldMapping.ClassNumbers[i].Number != newMapping.ClassNumbers[i].Number)
                    return false;
            }

            return true;
        }
    }


    // -------------------------------------------------------------------------
    // Messages
    // -------------------------------------------------------------------------

    public class GetAvailableSpectralFiltersForSelectedBoreholesStarted : Message, IProjectSpecific
    {

        // ---------------------------------------------------------------------
        // Constants
        // ---------------------------------------------------------------------

        public new const string Type = "GetAvailableSpectralFiltersForSelectedBoreholesStarted";


        // ---------------------------------------------------------------------
        // Properties
        // ---------------------------------------------------------------------

        public string ProjectId { get; }


        // ---------------------------------------------------------------------
        // Constructors
        // ---------------------------------------------------------------------

        public GetAvailableSpectralFiltersForSelectedBoreholesStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

    }

    /// <summary>
    /// Sent when the computed map matches the stored one and force was not set, so there is no new
    /// map to deliver.
    /// </summary>
    public class GetAvailableSpectralFiltersForSelectedBoreholesDone : Message, IProjectSpecific
    {

        // ---------------------------------------------------------------------
        // Constants
        // ---------------------------------------------------------------------

        public new const string Type = "GetAvailableSpectralFiltersForSelectedBoreholesDone";


        // ---------------------------------------------------------------------
        // Properties
        // ---------------------------------------------------------------------

        public string ProjectId { get; }


        // ---------------------------------------------------------------------
        // Constructors
        // ---------------------------------------------------------------------

        public GetAvailableSpectralFiltersForSelectedBoreholesDone(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

    }

    /// <summary>
    /// Sent with the freshly computed map whenever it differs from the stored one or force was set.
    /// </summary>
    public class GetAvailableSpectralFiltersForSelectedBoreholesSuccess : Message, IProjectSpecific
    {

        // ---------------------------------------------------------------------
        // Constants
        // ---------------------------------------------------------------------

        public new const string Type = "GetAvailableSpectralFiltersForSelectedBoreholesSuccess";


        // ---------------------------------------------------------------------
        // Properties
        // ---------------------------------------------------------------------

        public string ProjectId { get; }

        /// <summary>
        /// Keyed by filter; each value was built only from the selected boreholes that carry that
        /// filter.
        /// </summary>
        public Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel> Result { get; }


        // ---------------------------------------------------------------------
        // Constructors
        // ---------------------------------------------------------------------

        public GetAvailableSpectralFiltersForSelectedBoreholesSuccess(string projectId, Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel> filter) : base(Type)
        {
            ProjectId = projectId;
            Result = filter;
        }

    }

    /// <summary>
    /// Sent when any step of Execute after its start throws; it carries the exception for the
    /// receiver to handle.
    /// </summary>
    public class GetAvailableSpectralFiltersForSelectedBoreholesFailure : Message, IProjectSpecific
    {

        // ---------------------------------------------------------------------
        // Constants
        // ---------------------------------------------------------------------

        public new const string Type = "GetAvailableSpectralFiltersForSelectedBoreholesFailure";


        // ---------------------------------------------------------------------
        // Properties
        // ---------------------------------------------------------------------

        public string ProjectId { get; }

        public Exception Exception { get; }


        // ---------------------------------------------------------------------
        // Constructors
        // ---------------------------------------------------------------------

        public GetAvailableSpectralFiltersForSelectedBoreholesFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

    }

}
