/*
 * Prepares the borehole's class-mean library retriever for one spectral classification filter and
 * then marks which mineral class numbers have spectral data. Run reads the state once and picks
 * the first box with valid classification groups. It stops quietly when the filter is null, when
 * no box qualifies, or when an update for the same filter is already busy. Otherwise it dispatches
 * Started and does the work on a background task. If the retriever is already configured for the
 * selected multi-SOM group it is reused and Done follows; if it is configured now, Success
 * follows. Any exception, including missing mappings, becomes a Failure message.
 */
using IXTADOR.Shared.Services.SpectralOperations;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Selectors;
using Mitatix.App.Common.General;
using Mitatix.App.Common.General.Exceptions;
using Mitatix.App.Common.Redux;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class ConfigureMineralClassMappingsLibraryData : AsyncAction<AppState>
    {
        public const string Type = "ConfigureMineralClassMappingsLibraryData";
        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly SpectralClassificationFilter _filter;

        public ConfigureMineralClassMappingsLibraryData(string projectId, string boreholeId, SpectralClassificationFilter filter) : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            _filter = filter;
        }

        /// <summary>
        /// Delegates to the static Run with the values captured by the constructor, so Run can also
        /// be called directly without building the action.
        /// </summary>
        public override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            return Run(dispatch, getState, cancellationToken, _projectId, _boreholeId, _filter);
        }

        public static async Task Run(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken, string projectId, string boreholeId, SpectralClassificationFilter _filter)
        {
            // A null filter returns before anything is dispatched, so no Started, Done or Failure
            // message is sent.
            if (_filter == null) return;

            var appState = getState();
            var borehole = appState.GetBoreholeState(boreholeId);
            var state = borehole.SpectralClassification;
            // A null box id means no box in the borehole has valid classification groups; like the
            // null filter, this exits without dispatching.
            var boxId = appState.GetFirstBoxIdWithValidClassificationGroups(boreholeId);
            if (boxId == null) return;

            var boxState = borehole.Boxes[boxId];
            // An entry for this filter with IsBusy set means an earlier run for the same filter
            // has not finished, so this call returns without dispatching.
            if (state.ConfigureMineralClassMappingsLibraryData.TryGetValue(_filter, out UpdateObject<object> update) && update.IsBusy) return;

            try
            {
                dispatch(new ConfigureMineralClassMappingsLibraryDataStarted(projectId, boreholeId, _filter));
                // The lambda returns true when the retriever was configured in this run and false
                // when the existing configuration was reused; that result picks Success or Done
                // below.
                if (await Task.Run(async () =>
                    {
                        var libraryRetriever = state.LibraryRetriever;

                        var multiSom = GetSelectedMultiSom(boxState, _filter);

                        // A null IsConfigured counts as not configured, so the retriever is
                        // configured afresh.
                        if (libraryRetriever.IsConfigured.GetValueOrDefault() && libraryRetriever.ClassGroup.Equals(multiSom))
                        {
                            // On reuse, the HasData flags are refreshed only when the state asks
                            // for it; either way the result is false, so Done is dispatched.
                            if (state.ShouldConfigure) ConfigureMineralClassifications(state, libraryRetriever, _filter);

                            return false;
                        }

                        try
                        {
                            await libraryRetriever.Configure(boxId, multiSom);
                        }
                        catch (Exception e)
                        {
                            // The wrapper keeps the original error as its inner exception; it
                            // reaches the outer catch and is sent as Failure.
                            throw new Exception("Unable to configure library retriever", e);
                        }

                        ConfigureMineralClassifications(state, libraryRetriever, _filter);

                        return true;

                    }))
                {
                    dispatch(new ConfigureMineralClassMappingsLibraryDataSuccess(projectId, boreholeId, _filter));
                }
                else
                {
                    dispatch(new ConfigureMineralClassMappingsLibraryDataDone(projectId, boreholeId, _filter));
                }
            }
            catch (Exception exception)
            {
                dispatch(new ConfigureMineralClassMappingsLibraryDataFailure(projectId, boreholeId, _filter, exception));
            }
        }

        /// <summary>
        /// Both throws here escape the background task and are reported as Failure: one when the
        /// editable mappings are not loaded, the other when none exist for this filter.
        /// </summary>
        private static void ConfigureMineralClassifications(SpectralClassificationState state, IXTADOR.Shared.Services.SpectralOperations.IClassMeanLibraryRetriever libraryRetriever, SpectralClassificationFilter _filter)
        {
            if (state.EditableMineralClassMappings.Object == null)
            {
                throw new Exception("Unable to configure mineral classifications. Mineral class mappings did not download");
            }

            if (state.EditableMineralClassMappings.Object.TryGetValue(_filter, out var mappings))
            {
              foreach (var mapping in mappings)
              {
                ConfigureMineralClassNumbers(mapping, _filter, libraryRetriever);
              }
            }
            else
            {
                throw new NoMineralClassMappingForFilterException("There doesn't exist a mineral class mapping for the selected filter");
            }
        }

        /// <summary>
        /// Keeps only the box's class groups of the multi-SOM type and returns the first whose
        /// sensor and SOM level match the filter; it returns null when the box has no class groups
        /// or none match.
        /// </summary>
        private static MultiSomClassGroupState GetSelectedMultiSom(BoxState boxState, SpectralClassificationFilter filter)
        {
            var available = boxState.ClassGroups?.Values.Where(x => x as IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects.MultiSomClassGroup != null).ToList();

            return available?.FirstOrDefault(x => x.Sensor == filter.Sensor && x.SomLevel == filter.ClassificationGroup.SOMLEVELNAME);
        }

        /// <summary>
        /// A class number has data when any reflectance value in its library is above zero. For
        /// example [0, 0, 0.12] gives true, and all zeros gives false. Class numbers with no
        /// library keep their current flag, and the change event fires once per mapping only if
        /// some flag flipped.
        /// </summary>
        private static void ConfigureMineralClassNumbers(DisplayModels.EditableMineralClassMappingDisplay mapping, SpectralClassificationFilter filter, IClassMeanLibraryRetriever libraryRetriever)
        {
            var changed = false;

            foreach (var number in mapping.ClassNumbers)
            {
                var classNumber = number.Number;

                var library = libraryRetriever.LibraryForClass(classNumber);

                if (library != null)
                {
                    var hasData = library.HyperspectralData.Reflectance.Any(x => x > 0);
                    if(number.HasData != hasData)
                    {
                        changed = true;
                    number.HasData = hasData;
                    }
                }
              
            }
            if(changed)
              mapping.RaiseHasDataChanged();
        }

        private static object _lock = new object();
        private static SafeDictionary<string, bool> busyLocks = new SafeDictionary<string, bool>();
    }
}
