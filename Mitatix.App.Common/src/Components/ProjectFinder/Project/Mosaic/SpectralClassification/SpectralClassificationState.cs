/*
 * Holds the spectral classification screen's state and folds messages into it. A single static
 * Reduce switches on each message's type name, changes the given state in place and returns that
 * same instance. Asynchronous work is tracked through Start, Success, Failure or Stop calls on
 * UpdateObject properties, with one wrapper per operation or one per filter or box. Selection
 * changes follow a fixed order: copy SelectedClassNumbers and SelectedClassificationMappings,
 * change the copies through the private helpers, then pass the copies to Success. The helpers also
 * set IsSelected, ShadowSelected and IsExpanded directly on the mineral and class number objects,
 * so the old and new collections share those objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Components.Exceptions;
using IXTADOR.Shared.Services;
using System.Linq.Expressions;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Threading;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.JobManager.Jobs;
using Mitatix.App.Common.General;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using IXTADOR.Shared.Services.SpectralOperations;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Selectors;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Chains;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification
{
    /// <summary>
    /// Most properties are UpdateObject wrappers without a public setter. Reduce therefore changes
    /// them by calling Start, Success, Failure, Stop or ClearException on the wrapper that already
    /// exists, never by replacing it. The plain flags further down have internal or private
    /// setters, and Reduce assigns them directly.
    /// </summary>
    public class SpectralClassificationState
    {
        #region public fields

        /// <summary>
        /// Resolved from the MvvmCross container in the property initializer, so the lookup happens
        /// once for each state instance, when that instance is constructed.
        /// </summary>
        public IClassMeanLibraryRetriever LibraryRetriever { get; } = Mvx.Resolve<IClassMeanLibraryRetriever>();

        /// <summary>
        /// The filter whose mineral groups are being edited. The mineral group branches of Reduce
        /// read its Object to choose which list in EditableMineralClassMappings they change. The
        /// filter change branch clears the mineral selection only when this value actually changes.
        /// </summary>
        public UpdateObject<SpectralClassificationFilter> SelectedSpectralClassificationFilter { get; } =
            new UpdateObject<SpectralClassificationFilter>();

        /// <summary>
        /// Holds the editable mineral groups for each filter. It is constructed without an initial
        /// value, so its Object may be unset until a create, update, move or transfer Success
        /// supplies a dictionary. The remove, expand and collapse branches guard against that with
        /// a null check. The other branches copy or read the Object directly.
        /// </summary>
        public UpdateObject<SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>> EditableMineralClassMappings { get; private set; } =
          new UpdateObject<SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>>();

        /// <summary>
        /// Holds one UpdateObject per filter that tracks library configuration. The Started,
        /// Success and Failure branches create an entry the first time its filter appears. Done
        /// only stops an entry that already exists.
        /// </summary>
        public SafeDictionary<SpectralClassificationFilter, UpdateObject<object>>
            ConfigureMineralClassMappingsLibraryData { get; } =
            new SafeDictionary<SpectralClassificationFilter, UpdateObject<object>>();
            
        /// <summary>
        /// Tracks downloads, keyed first by box id and then by class group, with one UpdateObject
        /// per pair. DownloadSpectralDataStarted and BoxDownloadJobCompleted each create the pair
        /// the first time they see it and update it after that.
        /// </summary>
        public SafeDictionary<string, Dictionary<MultiSomClassGroup, UpdateObject<object>>>
            BoxSpectralData { get; } =
            new SafeDictionary<string, Dictionary<MultiSomClassGroup, UpdateObject<object>>>();

        // stores the data to set up the borehole chain from the selected product back up to the project level
        // needed for automatically selecting the proper navigation chain
        public UpdateObject<object> DetailsChainLoader { get; } = new UpdateObject<object>();

        
        /// <summary>
        /// Holds the stored mappings for the borehole. Fetch, save and
        /// ApplyClassificationMappingsMessage all write here. The fetch flow starts the wrapper
        /// with the Fetch activity and the save flow starts it with Save, so one wrapper serves
        /// both.
        /// </summary>
        public UpdateObject<List<ClassificationMapping>> ClassificationMappings { get; } =
            new UpdateObject<List<ClassificationMapping>>();
        
        
        #region product & mineral actions

        
        /// <summary>
        /// One lock wrapper shared by the fetch, lock and unlock flows. Each successful flow
        /// replaces the stored lock with the lock its message carries.
        /// </summary>
        public UpdateObject<ISpectralClassificationLockData> BoreholeLock { get; } =
            new UpdateObject<ISpectralClassificationLockData>();
        /// <summary>
        /// The most recently saved mineral group. When a save succeeds, the group is also turned
        /// into an editable display, added under the current filter and toggled into the selection.
        /// </summary>
        public UpdateObject<MineralGroup> MineralGroup { get; } = new UpdateObject<MineralGroup>();
        /// <summary>
        /// Tracks only the deletion of selected downstream products: Start with the Delete
        /// activity, then Success with null, or Failure with the message's exception.
        /// </summary>
        public UpdateObject<object> SelectedDownStreamProducts { get; } = new UpdateObject<object>();


        #region unsaved mineral mapping

        /// <summary>
        /// Starts with an empty dictionary, so readers see an empty map before the first
        /// GetUnsavedMineralClassMappingsSuccess arrives. A successful fetch of the borehole's
        /// mappings resets it to a new empty dictionary.
        /// </summary>
        public UpdateObject<SafeDictionary<SpectralClassificationFilter, IEnumerable<UnsavedMineralClassMapping>>>
            UnsavedMineralClassMappings { get; } =
            new UpdateObject<SafeDictionary<SpectralClassificationFilter, IEnumerable<UnsavedMineralClassMapping>>>(new SafeDictionary<SpectralClassificationFilter, IEnumerable<UnsavedMineralClassMapping>>());
        
        #endregion
        #endregion

        /// <summary>
        /// The class numbers currently selected, starting empty. The helpers set each number's
        /// IsSelected flag as they add it to this list or remove it. A move into a mineral group
        /// leaves the list's contents unchanged.
        /// </summary>
        public UpdateObject<List<ClassNumber>> SelectedClassNumbers { get; } =
            new UpdateObject<List<ClassNumber>>(new List<ClassNumber>());

        /// <summary>
        /// The mineral group displays currently selected, starting empty. Helpers add and remove
        /// displays here and set each display's IsSelected flag to match. Several branches also
        /// remove displays from this list when those displays leave EditableMineralClassMappings.
        /// </summary>
        public UpdateObject<MvxObservableCollection<EditableMineralClassMappingDisplay>>
            SelectedClassificationMappings { get; private set; } =
            new UpdateObject<MvxObservableCollection<EditableMineralClassMappingDisplay>>(
                new MvxObservableCollection<EditableMineralClassMappingDisplay>());

        /// <summary>
        /// Starts at 0.5. The opacity message replaces it with the message's value, and Reduce
        /// copies that value without clamping it.
        /// </summary>
        public double Opacity { get; internal set; } = 0.5;

        public UpdateObject<List<ClassificationProductStatus>> ProductState { get; private set; } =
            new UpdateObject<List<ClassificationProductStatus>>(new List<ClassificationProductStatus>());

        /// <summary>
        /// The class number under a pending press. A plain press on an already selected number sets
        /// it, and so does a Ctrl press. A Ctrl release clears it, and so does any change that
        /// makes a single number the whole selection. The move branch also reads it, so the shadow
        /// number travels with the selected numbers.
        /// </summary>
        public ClassNumber ShadowSelectedClassNumber { get; private set; }

        public bool BlackBackground { get; internal set; }

        public bool ShowClassification { get; internal set; }

        /// <summary>
        /// Switching tabs re-publishes one selection. The Edit tab passes SelectedClassNumbers to
        /// Success again with its current list. Any other tab does the same with
        /// SelectedClassificationMappings.
        /// </summary>
        public SpectralTabItem SelectedTabControl { get; internal set; }

        /// <summary>
        /// Changed only by the expand and collapse messages. Those messages also set IsExpanded on
        /// every group of every filter.
        /// </summary>
        public bool AreMineralsExpanded { get; private set; }


        #region Class Mapping Display Properties

        /// <summary>
        ///     Stores whether the mappings still need to be configured. Once configured, set back to false to avoid unnecessary
        ///     reconfiguration.
        /// </summary>
        public bool ShouldConfigure { get; internal set; }

        #endregion
        #endregion

        #region public methods

        /// <summary>
        /// Matches message.MessageType against message class names taken with nameof. Two cases
        /// differ: the removal case uses RemoveMineralGroupFromClassification.Type, and the opacity
        /// case uses a literal string. A type that matches no case leaves the state as it was. The
        /// state is changed in place, and every path returns the same instance, including the two
        /// early returns. Most branches cast with To&lt;T&gt;(); some use as.
        /// </summary>
        public static SpectralClassificationState Reduce(SpectralClassificationState state, Message message)
        {
            switch (message.MessageType)
            {
                #region FetchClassificationMappingsForBorehole

                case nameof(FetchClassificationMappingsForBoreholeStarted):
                    // Fetching uses the same wrapper as saving changes. The Fetch activity set
                    // here is what tells a fetch apart from the Save activity that
                    // SaveClassificationMappingChangesStarted sets.
                    state.ClassificationMappings.Start(UpdateActivity.Fetch);
                    break;
                case nameof(FetchClassificationMappingsForBoreholeSuccess):
                    FetchClassificationMappingsForBoreholeSuccess fetchClassificationMappingsForBoreholeSuccessMessage =
                        message.To<FetchClassificationMappingsForBoreholeSuccess>();
                    state.ClassificationMappings.Success(fetchClassificationMappingsForBoreholeSuccessMessage
                        .ClassificationMappings);
                    // The stored mappings replace the editable ones (a fetch lands only without
                    // unsaved edits, or when they are discarded), so nothing is left unsaved.
                    state.UnsavedMineralClassMappings.Success(new SafeDictionary<SpectralClassificationFilter, IEnumerable<UnsavedMineralClassMapping>>());
                    break;
                case nameof(FetchClassificationMappingsForBoreholeFailure):
                    var fetchClassificationMappingsForBoreholeFailureMessage =
                        message as FetchClassificationMappingsForBoreholeFailure;
                    state.ClassificationMappings.Failure(fetchClassificationMappingsForBoreholeFailureMessage
                        .Exception);

                    break;
                #endregion

                #region CreateEditableMineralClassMappings

                case nameof(CreateEditableMineralClassMappingsStarted):
                    // Creating editable groups shares this wrapper with the project-minerals
                    // update flow. That flow also starts the wrapper with Fetch and ends it with
                    // Success, Failure or Stop.
                    state.EditableMineralClassMappings.Start(UpdateActivity.Fetch);
                    break;
                case nameof(CreateEditableMineralClassMappingsSuccess):
                    CreateEditableMineralClassMappingsSuccess createEditableMineralClassMappingsSuccessMessage =
                        message.To<CreateEditableMineralClassMappingsSuccess>();
                    state.EditableMineralClassMappings.Success(createEditableMineralClassMappingsSuccessMessage
                        .EditableMineralClassMappings);
                    // Newly created editable groups need library configuration. The Success and
                    // Done branches of ConfigureMineralClassMappingsLibraryData set this flag back
                    // to false. Failure leaves it unchanged.
                    state.ShouldConfigure = true;
                    // The current selections point at displays from before this create, so they
                    // are dropped. Copies of both selection collections are cleared through
                    // DeselectAllMinerals and then published. Clearing also turns off IsSelected
                    // on the old displays and on their selected class numbers.
                    var selectedClassNumbers = new List<ClassNumber>(state.SelectedClassNumbers.Object);
                    var selectedClassificationMappings = new MvxObservableCollection<EditableMineralClassMappingDisplay>(state.SelectedClassificationMappings.Object);
                    DeselectAllMinerals(selectedClassificationMappings, selectedClassNumbers);
                    state.SelectedClassNumbers.Success(selectedClassNumbers);
                    state.SelectedClassificationMappings.Success(selectedClassificationMappings);
                    break;
                case nameof(CreateEditableMineralClassMappingsFailure):
                    var createEditableMineralClassMappingsFailureMessage =
                        message.To<CreateEditableMineralClassMappingsFailure>();
                    state.EditableMineralClassMappings.Failure(createEditableMineralClassMappingsFailureMessage
                        .Exception);

                    break;
                #endregion

                #region ChangeSelectedMineralFilter

                case nameof(ChangeSelectedMineralFilterStartedMessage):
                    ChangeSelectedMineralFilterStartedMessage
                        changeSelectedMineralFilterStartedMessage =
                            message.To<ChangeSelectedMineralFilterStartedMessage>();
                    state.SelectedSpectralClassificationFilter.Start(UpdateActivity.Fetch);
                    break;
                case nameof(ChangeSelectedMineralFilterSuccessMessage):
                    ChangeSelectedMineralFilterSuccessMessage
                        changeSelectedMineralFilterSuccessMessage =
                            message.To<ChangeSelectedMineralFilterSuccessMessage>();
                    // The selection is cleared only when the filter actually changes. Choosing the
                    // same filter again just records Success with it. The comparison uses != on
                    // the filter objects, which is a reference comparison unless the filter type
                    // overloads the operator.
                    if (changeSelectedMineralFilterSuccessMessage.SelectedSpectralClassificationFilter != state.SelectedSpectralClassificationFilter.Object)
                    {
                        // update with a copy so that there is a clear change with the updated state
                        List<ClassNumber> selectedClassNumbers2 =
                            new List<ClassNumber>(state.SelectedClassNumbers.Object);
                        MvxObservableCollection<EditableMineralClassMappingDisplay>
                            selectedClassificationMappings2 =
                                new MvxObservableCollection<EditableMineralClassMappingDisplay>(
                                    state.SelectedClassificationMappings.Object);

                        DeselectAllMinerals(selectedClassificationMappings2, selectedClassNumbers2);
                        state.SelectedClassNumbers.Success(selectedClassNumbers2);
                        state.SelectedClassificationMappings.Success(selectedClassificationMappings2);
                        // EditableMineralClassMappings receives its own current dictionary again,
                        // so it goes through a Success although its groups did not change. This
                        // happens before the filter's own Success at the end of the branch, so at
                        // this point SelectedSpectralClassificationFilter still holds the previous
                        // filter.
                        state.EditableMineralClassMappings.Success(state.EditableMineralClassMappings.Object);
                    }
                    state.SelectedSpectralClassificationFilter.Success(changeSelectedMineralFilterSuccessMessage
                        .SelectedSpectralClassificationFilter);
                    break;
                case nameof(ChangeSelectedMineralFilterFailureMessage):
                    ChangeSelectedMineralFilterFailureMessage
                        changeSelectedMineralFilterFailureMessage =
                            message as ChangeSelectedMineralFilterFailureMessage;
                    // A failure here is recorded on SelectedSpectralClassificationFilter, so the
                    // filter's own activity started above ends with a result.
                    state.SelectedSpectralClassificationFilter.Failure(changeSelectedMineralFilterFailureMessage.Exception);
                    
                    break;

                #endregion

                #region Configure library
                case nameof(ConfigureMineralClassMappingsLibraryDataStarted):
                    ConfigureMineralClassMappingsLibraryDataStarted
                        configureMineralClassMappingsLibraryStartedMessage =
                            message.To<ConfigureMineralClassMappingsLibraryDataStarted>();
                    // Started, Success and Failure each create the filter's wrapper if it is
                    // missing. That way the first event for a new filter is recorded instead of
                    // dropped.
                    if (state.ConfigureMineralClassMappingsLibraryData.TryGetValue(
                        configureMineralClassMappingsLibraryStartedMessage.SpectralClassificationFilter,
                        out UpdateObject<object> value))
                        {
                        value.Start(UpdateActivity.Fetch);
                    }
                    else
                    {
                        UpdateObject<object> startUpdateObject = new UpdateObject<object>();
                        startUpdateObject.Start(UpdateActivity.Fetch);
                        state.ConfigureMineralClassMappingsLibraryData.Add(
                            configureMineralClassMappingsLibraryStartedMessage.SpectralClassificationFilter,
                            startUpdateObject);
                    }

                    break;

                case nameof(ConfigureMineralClassMappingsLibraryDataSuccess):
                    ConfigureMineralClassMappingsLibraryDataSuccess
                        configureMineralClassMappingsLibrarySuccessMessage =
                            message.To<ConfigureMineralClassMappingsLibraryDataSuccess>();
                    if (state.ConfigureMineralClassMappingsLibraryData.TryGetValue(
                        configureMineralClassMappingsLibrarySuccessMessage.SpectralClassificationFilter,
                        out UpdateObject<object> configureSuccessUpdateObject))
                    {
                        configureSuccessUpdateObject.Success(new object());
                    }
                    else
                    {
                        UpdateObject<object> successUpdateObject = new UpdateObject<object>();
                        successUpdateObject.Success(new object());
                        state.ConfigureMineralClassMappingsLibraryData.Add(
                            configureMineralClassMappingsLibrarySuccessMessage.SpectralClassificationFilter,
                            successUpdateObject);
                    }
                    // Both Success and Done end a configuration pass, so ShouldConfigure drops to
                    // false after either one. Failure does not reset the flag.
                    state.ShouldConfigure = false;
                    break;

                case nameof(ConfigureMineralClassMappingsLibraryDataDone):
                    ConfigureMineralClassMappingsLibraryDataDone
                        configureMineralClassMappingsLibraryDoneMessage =
                            message.To<ConfigureMineralClassMappingsLibraryDataDone>();
                    // Unlike the other three configuration branches, Done never adds an entry. For
                    // a filter that was never started, nothing is stopped, but ShouldConfigure is
                    // still cleared.
                    if (state.ConfigureMineralClassMappingsLibraryData.TryGetValue(
                        configureMineralClassMappingsLibraryDoneMessage.SpectralClassificationFilter,
                        out UpdateObject<object> stopUpdateObject))
                    {
                        stopUpdateObject.Stop();
                    }
                    state.ShouldConfigure = false;
                    break;

                case nameof(ConfigureMineralClassMappingsLibraryDataFailure):
                    ConfigureMineralClassMappingsLibraryDataFailure
                        configureMineralClassMappingsLibraryFailureMessage =
                            message.To<ConfigureMineralClassMappingsLibraryDataFailure>();

                    if (state.ConfigureMineralClassMappingsLibraryData.TryGetValue(
                        configureMineralClassMappingsLibraryFailureMessage.SpectralClassificationFilter,
                        out UpdateObject<object> configureFailureUpdateObject))
                    {
                        configureFailureUpdateObject.Failure(configureMineralClassMappingsLibraryFailureMessage.Exception);
                    }
                    else
                    {
                        UpdateObject<object> updateObjectFailure = new UpdateObject<object>();
                        updateObjectFailure.Failure(
                            configureMineralClassMappingsLibraryFailureMessage.Exception);
                        state.ConfigureMineralClassMappingsLibraryData.Add(
                            configureMineralClassMappingsLibraryFailureMessage.SpectralClassificationFilter,
                            updateObjectFailure);
                    }

                    break;
                #endregion

                #region Download data
                case nameof(DownloadSpectralDataStarted):
                    DownloadSpectralDataStarted downloadSpectralDataStartedMessage =
                        message.To<DownloadSpectralDataStarted>();


                    // BoxSpectralData is nested, so this two-key TryGetValue and Add reach the
                    // single wrapper for this box and class group together. The first Started for
                    // a pair creates the wrapper. Later ones restart it with Fetch.
                    if (state.BoxSpectralData.TryGetValue(downloadSpectralDataStartedMessage.BoxId,
                        downloadSpectralDataStartedMessage.MultiSomClassGroup, out UpdateObject<object> downloadStartUpdateObject))
                    {
                        downloadStartUpdateObject.Start(UpdateActivity.Fetch);
                    }
                    else
                    {
                        UpdateObject<object> updateObject = new UpdateObject<object>();
                        updateObject.Start(UpdateActivity.Fetch);
                        state.BoxSpectralData.Add(downloadSpectralDataStartedMessage.BoxId,
                            downloadSpectralDataStartedMessage.MultiSomClassGroup, updateObject);
                    }

                    break;
                case nameof(BoxDownloadJobCompleted):
                    BoxDownloadJobCompleted boxDownloadJobCompleted = message.To<BoxDownloadJobCompleted>();
                    // Only completions of DownloadSpectralDataForClassGroup jobs are handled, and
                    // other job types are ignored. The class group comes from the job itself,
                    // while the box id comes from the completion message.
                    if (boxDownloadJobCompleted.Job is DownloadSpectralDataForClassGroup)
                    {
                        DownloadSpectralDataForClassGroup downloadJob =
                            (DownloadSpectralDataForClassGroup) boxDownloadJobCompleted.Job;
                        // A job status other than Done or Failed falls through the inner switch,
                        // and the box entry stays as it was.
                        switch (boxDownloadJobCompleted.Job.Status)
                        {
                            case JobStatus.Done:

                                BoxDownloadJobCompleted jobSuccessMessage = boxDownloadJobCompleted;

                                if (state.BoxSpectralData.TryGetValue(jobSuccessMessage.BoxId, downloadJob.ClassGroup,
                                    out UpdateObject<object> successUpdateObject))
                                {
                                    successUpdateObject.Success(new object());
                                }
                                else
                                {
                                    UpdateObject<object> updateObject = new UpdateObject<object>();
                                    updateObject.Success(new object());
                                    state.BoxSpectralData.Add(jobSuccessMessage.BoxId,
                                        downloadJob.ClassGroup, updateObject);
                                }

                                break;

                            case JobStatus.Failed:

                                BoxDownloadJobCompleted jobFailMessage = boxDownloadJobCompleted;
                                // A failed job whose exception is not a
                                // DownloadSpectralDataForClassGroupException changes nothing. The
                                // entry keeps whatever Started last recorded for it.
                                if (jobFailMessage.Job.Exception is DownloadSpectralDataForClassGroupException
                                    exception)
                                {
                                    if (state.BoxSpectralData.TryGetValue(jobFailMessage.BoxId,
                                        downloadJob.ClassGroup, out UpdateObject<object> failureUpdateObject))
                                    {
                                        failureUpdateObject.Failure(exception);
                                    }
                                    else
                                    {
                                        UpdateObject<object> updateObject = new UpdateObject<object>();
                                        updateObject.Failure(exception);
                                        state.BoxSpectralData.Add(jobFailMessage.BoxId,
                                            downloadJob.ClassGroup, updateObject);
                                    }
                                }

                                break;
                        }
                    }

                    break;
                    #endregion

                #region mineral group actions
                case nameof(SelectMineralLegend):
                    SelectMineralLegend selectMineralLegendMessage =
                        message as SelectMineralLegend;
                    // A plain legend click clears both selection copies and then selects only the
                    // clicked mineral. Example: with A and B selected, clicking C leaves just C in
                    // SelectedClassificationMappings. The class numbers of A and B are also
                    // removed from SelectedClassNumbers, and their flags are turned off.
                    var selectedClassificationMags = new MvxObservableCollection<EditableMineralClassMappingDisplay>(state.SelectedClassificationMappings.Object);
                    var selectedClassNumberss = new List<ClassNumber>(state.SelectedClassNumbers.Object);
                    SelectMineralLegendDisplay(selectedClassificationMags, selectedClassNumberss,
                        selectMineralLegendMessage.MineralLegend);
                    state.SelectedClassificationMappings.Success(selectedClassificationMags);
                    state.SelectedClassNumbers.Success(selectedClassNumberss);
                    break;
                case nameof(SelectAddMineralLegend):
                    SelectAddMineralLegend selectAddMineralLegendMessage =
                        message.To<SelectAddMineralLegend>();
                    // An add-click toggles the mineral. If it is already in the selection, it is
                    // removed and its class numbers are deselected. Otherwise it joins the
                    // selection next to the minerals already there.
                    var selectedClassificationMagg = new MvxObservableCollection<EditableMineralClassMappingDisplay>(state.SelectedClassificationMappings.Object);
                    var selectedClassNumberse = new List<ClassNumber>(state.SelectedClassNumbers.Object);
                    AddMineralLegendDisplay(selectedClassificationMagg, selectedClassNumberse,
                        selectAddMineralLegendMessage.MineralLegend);
                    state.SelectedClassificationMappings.Success(selectedClassificationMagg);
                    state.SelectedClassNumbers.Success(selectedClassNumberse);
                    break;

                case nameof(MoveSelectedClassNumbersToMineralLegend):
                    MoveSelectedClassNumbersToMineralLegend moveSelectedClassNumbersToMineralLegendMessage =
                        message as MoveSelectedClassNumbersToMineralLegend;

                    // The move works on copies of both selections and of the filter dictionary,
                    // but reads the shadow number and the current filter straight from the state.
                    // The class number collections inside each mineral display are changed in
                    // place by the helpers, not copied.
                    var selectedClassificationMagggg =
                        new MvxObservableCollection<EditableMineralClassMappingDisplay>(state
                            .SelectedClassificationMappings.Object);
                    var selectedClassNumberseee = new List<ClassNumber>(state.SelectedClassNumbers.Object);
                    SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>
                        editableMineralClassMappings =
                            new SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>(
                                state.EditableMineralClassMappings.Object);

                    ClassNumber shadowSelectedClassNumber = state.ShadowSelectedClassNumber;
                    SpectralClassificationFilter selectedSpectralClassificationFilter =
                        state.SelectedSpectralClassificationFilter.Object;

                    EditableMineralClassMappingDisplay targetMineral =
                        moveSelectedClassNumbersToMineralLegendMessage.MineralLegend;
                    MoveSelectedClassNumbersIntoMineralLegend(selectedClassificationMagggg, selectedClassNumberseee, editableMineralClassMappings,
                        shadowSelectedClassNumber, selectedSpectralClassificationFilter, targetMineral);
                    state.SelectedClassificationMappings.Success(selectedClassificationMagggg);
                    // SelectedClassNumbers is published with the entries it already had. The move
                    // changes which mineral holds each number, not which numbers are selected.
                    // Minerals that become empty can drop out of the selection copy.
                    state.SelectedClassNumbers.Success(selectedClassNumberseee);
                    state.EditableMineralClassMappings.Success(editableMineralClassMappings);
                    break;

                #endregion

                #region mouse actions
                case nameof(MouseDownClassNumber):
                    MouseDownClassNumber mouseDownClassNumberMessage = message.To<MouseDownClassNumber>();

                    var selectedClassNumbersss = new List<ClassNumber>(state.SelectedClassNumbers.Object);


                    // A press on a number that is already selected only marks it as the shadow
                    // number, and the selection keeps all its numbers. A press on an unselected
                    // number replaces the whole selection with that number. Example: with {3,5}
                    // selected, pressing 5 keeps {3,5} and shadows 5, while pressing 8 gives {8}.
                    if (selectedClassNumbersss.Contains(mouseDownClassNumberMessage.ClassNumber))
                        ShadowAddClassNumber(state, mouseDownClassNumberMessage.ClassNumber);
                    else
                    {
                        SelectThisClassNumber(state, selectedClassNumbersss,
                            mouseDownClassNumberMessage.ClassNumber);
                        // Only this path publishes SelectedClassNumbers. The shadow path changes
                        // just the state's ShadowSelectedClassNumber and that number's
                        // ShadowSelected flag.
                        state.SelectedClassNumbers.Success(selectedClassNumbersss);
                    }

                    break;

                case nameof(MouseCtrlUpClassNumber):
                    MouseCtrlUpClassNumber mouseCtrlUpClassNumberMessage =
                        message as MouseCtrlUpClassNumber;
                    var selectedClassNumberssss = new List<ClassNumber>(state.SelectedClassNumbers.Object);
                    // A Ctrl release toggles the number in the selection. Example: with {3,5}, a
                    // Ctrl release on 7 gives {3,5,7}, and a later Ctrl release on 5 gives {3,7}.
                    // In both cases the state stops holding a shadow number.
                    FullAddRemoveClassNumber(state, selectedClassNumberssss,
                        mouseCtrlUpClassNumberMessage.ClassNumber);
                    state.SelectedClassNumbers.Success(selectedClassNumberssss);
                    break;

                case nameof(MouseCtrlDownClassNumber):
                    MouseCtrlDownClassNumber mouseCtrlDownClassNumberMessage =
                        message as MouseCtrlDownClassNumber;
                    // A Ctrl press never changes the selection. It only moves the shadow mark to
                    // this number and turns off the flag on the previous shadow number.
                    ShadowAddClassNumber(state, mouseCtrlDownClassNumberMessage.ClassNumber);
                    break;

                case nameof(MouseUpClassNumber):
                    MouseUpClassNumber mouseUpClassNumberMessage = message as MouseUpClassNumber;
                    var selectedClassNumbersssss = new List<ClassNumber>(state.SelectedClassNumbers.Object);
                    // A plain release always collapses the selection to this one number and drops
                    // the shadow. Example: after a press on an already selected 5 within {3,5},
                    // releasing on 5 leaves {5}.
                    SelectThisClassNumber(state, selectedClassNumbersssss, mouseUpClassNumberMessage.ClassNumber);
                    state.SelectedClassNumbers.Success(selectedClassNumbersssss);
                    break;
                #endregion


                
                case nameof(MoveMineralGroupsToClassification):
                    // move mineral groups to the classification: turn the incoming display types
                    // into editable datatypes and update EditableMineralClassMappings

                    MoveMineralGroupsToClassification
                        moveMineralGroupsToClassificationMessage =
                            message.To<MoveMineralGroupsToClassification>();
                    // ToEditableMineral builds editable displays from the incoming groups. Each
                    // display is added under the current filter and then toggled into the
                    // selection copies through AddMineralLegendDisplay.
                    MvxObservableCollection<EditableMineralClassMappingDisplay> editableMineral =
                        moveMineralGroupsToClassificationMessage.MineralGroups.ToEditableMineral();
                    SafeDictionary<SpectralClassificationFilter,
                            MvxObservableCollection<EditableMineralClassMappingDisplay>> editableMineralClassMappings2 =
                        new SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>(
                            state.EditableMineralClassMappings.Object);


                    MvxObservableCollection<EditableMineralClassMappingDisplay> cloneMineralGroups2 =
                        new MvxObservableCollection<EditableMineralClassMappingDisplay>(state
                            .SelectedClassificationMappings.Object);

                    List<ClassNumber> cloneClassNumbers =
                        new List<ClassNumber>(state
                            .SelectedClassNumbers.Object);

                    foreach (EditableMineralClassMappingDisplay dto in editableMineral)
                    {
                        SpectralClassificationStateSelectors.Add(editableMineralClassMappings2,
                            state.SelectedSpectralClassificationFilter.Object, dto);
                        // Note that this modifies the mutable objects within the Mineral Dictionary.
                        AddMineralLegendDisplay(cloneMineralGroups2, cloneClassNumbers, dto);
                    }

                    state.EditableMineralClassMappings.Success(editableMineralClassMappings2);
                    state.SelectedClassificationMappings.Success(cloneMineralGroups2);
                    state.SelectedClassNumbers.Success(cloneClassNumbers);

                    break;
                
                #region remove mineral group actions
                
                case RemoveMineralGroupFromClassification.Type:
                    RemoveMineralGroupFromClassification removeFromMineralLegendsMessage =
                        message as RemoveMineralGroupFromClassification;

                    // only do the operation if the mineral mapping we're removing exists.
                    if (state.EditableMineralClassMappings.Object?.Contains(state.SelectedSpectralClassificationFilter.Object, removeFromMineralLegendsMessage.MineralLegend) != true)
                        return state;
                    
                    var selectedClassificationMagggggg = new MvxObservableCollection<EditableMineralClassMappingDisplay>(state.SelectedClassificationMappings.Object);
                    var selectedClassNumberssssss = new List<ClassNumber>(state.SelectedClassNumbers.Object);

                    SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>
                        remainingMineralClassMappings = new SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>(state.EditableMineralClassMappings
                            .Object);



                    // The whole mineral selection is cleared before the group is removed from the
                    // current filter's list. That way the removed display cannot stay in
                    // SelectedClassificationMappings.
                    DeselectAllMinerals(selectedClassificationMagggggg, selectedClassNumberssssss);
                    remainingMineralClassMappings.Remove(
                        state.SelectedSpectralClassificationFilter.Object,
                        removeFromMineralLegendsMessage.MineralLegend);
                    
                    state.SelectedClassificationMappings.Success(selectedClassificationMagggggg);
                    state.SelectedClassNumbers.Success(selectedClassNumberssssss);
                    state.EditableMineralClassMappings.Success(remainingMineralClassMappings);
                    break;

                #endregion
                #region saving actions

                case nameof(UserChangedMineralGroup):
                    // Nothing is replaced here. The current dictionary is passed to Success again,
                    // so EditableMineralClassMappings goes through a Success after the user's
                    // change.
                    state.EditableMineralClassMappings.Success(state.EditableMineralClassMappings.Object);
                    break;

                case nameof(GetUnsavedMineralClassMappingsSuccess):
                    GetUnsavedMineralClassMappingsSuccess getUnsavedMineralClassMappingsSuccessMessage =
                        message as GetUnsavedMineralClassMappingsSuccess;
                    
                    state.UnsavedMineralClassMappings.Success(getUnsavedMineralClassMappingsSuccessMessage.UnsavedMineralClassMapping);

                    break;

                case nameof(SaveClassificationMappingChangesStarted):
                    state.ClassificationMappings.Start(UpdateActivity.Save);
                    break;
                
                case nameof(SaveClassificationMappingChangesSuccess):
                    SaveClassificationMappingChangesSuccess saveClassificationMappingChangesSuccessMessage =
                        message.To<SaveClassificationMappingChangesSuccess>();
                    // A successful save replaces the held mappings with the ones the message
                    // returns. Unlike a successful fetch, it leaves UnsavedMineralClassMappings as
                    // it was.
                    state.ClassificationMappings.Success(saveClassificationMappingChangesSuccessMessage
                        .ClassificationMappings);
                    break;

                case nameof(SaveClassificationMappingChangesFailure):
                    var saveClassificationMappingChangesFailureMessage =
                        message as SaveClassificationMappingChangesFailure;
                    state.ClassificationMappings.Failure(saveClassificationMappingChangesFailureMessage
                        .Exception);

                    break;

                #endregion

                case nameof(UpdateEditableMineralClassMappingsFromProjectMineralsStarted):
                    state.EditableMineralClassMappings.Start(UpdateActivity.Fetch);
                    break;
                case nameof(UpdateEditableMineralClassMappingsFromProjectMineralsDone):
                    // Done ends the project-minerals update with Stop and passes no groups.
                    // Success is the path that replaces the dictionary.
                    state.EditableMineralClassMappings.Stop();
                    break;
                case nameof(UpdateEditableMineralClassMappingsFromProjectMineralsSuccess):
                    UpdateEditableMineralClassMappingsFromProjectMineralsSuccess updateEditableMineralClassMappingsFromProjectMineralsSuccessMessage =
                        message as UpdateEditableMineralClassMappingsFromProjectMineralsSuccess;
                    state.EditableMineralClassMappings.Success(updateEditableMineralClassMappingsFromProjectMineralsSuccessMessage.EditableMineralClassMappings);
                    break;

                case nameof(UpdateEditableMineralClassMappingsFromProjectMineralsFailed):
                    UpdateEditableMineralClassMappingsFromProjectMineralsFailed updateEditableMineralClassMappingsFromProjectMineralsFailedMessage =
                        message as UpdateEditableMineralClassMappingsFromProjectMineralsFailed;
                    state.EditableMineralClassMappings.Failure(updateEditableMineralClassMappingsFromProjectMineralsFailedMessage.Exception);
                    
                    break;

                case nameof(SaveMineralGroupStarted):
                    SaveMineralGroupStarted saveMineralGroupStartedMessage = message.To<SaveMineralGroupStarted>();
                    state.MineralGroup.Start(UpdateActivity.Save);
                    break;

                case nameof(SaveMineralGroupSuccess):
                    SaveMineralGroupSuccess saveMineralGroupSuccessMessage = message.To<SaveMineralGroupSuccess>();
                    state.MineralGroup.Success(saveMineralGroupSuccessMessage.MineralGroup);


                    var selectedClassNumbersssssss = new List<ClassNumber>(state.SelectedClassNumbers.Object);
                    var selectedClassificationMagggggggg = new MvxObservableCollection<EditableMineralClassMappingDisplay>(state.SelectedClassificationMappings.Object);
                    SafeDictionary<SpectralClassificationFilter,
                            MvxObservableCollection<EditableMineralClassMappingDisplay>>
                        savedMineralClassMappings =
                        new SafeDictionary<SpectralClassificationFilter,
                            MvxObservableCollection<EditableMineralClassMappingDisplay>>(
                            state.EditableMineralClassMappings.Object);

                    // The saved group is converted first to a display and then to an editable
                    // display. It is added under the current filter and passed through
                    // AddMineralLegendDisplay. If the selection copy does not already contain it,
                    // the new display ends up selected.
                    EditableMineralClassMappingDisplay mineralst = saveMineralGroupSuccessMessage.MineralGroup
                            .ToDisplay()
                            .ToEditableMineral();

                    savedMineralClassMappings.Add(
                        state.SelectedSpectralClassificationFilter.Object,
                        mineralst);
                    
                    AddMineralLegendDisplay(selectedClassificationMagggggggg, selectedClassNumbersssssss,
                        mineralst);
                    
                    state.SelectedClassificationMappings.Success(selectedClassificationMagggggggg);
                    state.SelectedClassNumbers.Success(selectedClassNumbersssssss);
                    state.EditableMineralClassMappings.Success(savedMineralClassMappings);
                    break;

                case nameof(SaveMineralGroupFailure):
                    SaveMineralGroupFailure saveMineralGroupFailureMessage = message.To<SaveMineralGroupFailure>();
                    state.MineralGroup.Failure(saveMineralGroupFailureMessage.Exception);
                    break;

                #region Selected Borehole Lock Actions

                case nameof(FetchSpectralClassificationBoreholeLockStarted):
                    FetchSpectralClassificationBoreholeLockStarted
                        fetchBoreholeLockStartedMessage =
                            message.To<FetchSpectralClassificationBoreholeLockStarted>();
                    // The fetch, lock and unlock flows each start BoreholeLock with their own
                    // activity: Fetch here, Save for locking and Edit for unlocking. Each Success
                    // stores the lock object its message carries, and each Failure records that
                    // message's exception.
                    state.BoreholeLock.Start(UpdateActivity.Fetch);
                    break;

                case nameof(FetchSpectralClassificationBoreholeLockSuccess):
                    var
                        fetchBoreholeLockSuccessMessage = message.To<FetchSpectralClassificationBoreholeLockSuccess>();
                    state.BoreholeLock.Success(fetchBoreholeLockSuccessMessage.Lock);
                    break;

                case nameof(FetchSpectralClassificationBoreholeLockFailed):
                    var
                        fetchBoreholeLockFailedMessage =
                            message.To<FetchSpectralClassificationBoreholeLockFailed>();
                    state.BoreholeLock.Failure(fetchBoreholeLockFailedMessage.Exception);
                    break;

                case nameof(LockSpectralClassificationForBoreholeStarted):
                    LockSpectralClassificationForBoreholeStarted lockBoreholeForEditingStartedMessage =
                        message.To<LockSpectralClassificationForBoreholeStarted>();
                    state.BoreholeLock.Start(UpdateActivity.Save);
                    break;

                case nameof(LockSpectralClassificationForBoreholeSuccess):
                    var lockBoreholeForEditingSuccessMessage =
                        message.To<LockSpectralClassificationForBoreholeSuccess>();
                    state.BoreholeLock.Success(lockBoreholeForEditingSuccessMessage.Lock);
                    break;

                case nameof(LockSpectralClassificationForBoreholeFailed):
                    var lockBoreholeForEditingFailedMessage =
                        message.To<LockSpectralClassificationForBoreholeFailed>();
                    state.BoreholeLock.Failure(lockBoreholeForEditingFailedMessage.Exception);
                    break;
                case nameof(UnlockBoreholeForClassificationEditingStarted):
                    UnlockBoreholeForClassificationEditingStarted unlockBoreholeForEditingStartedMessage =
                        message.To<UnlockBoreholeForClassificationEditingStarted>();
                    state.BoreholeLock.Start(UpdateActivity.Edit);
                    break;

                case nameof(UnlockBoreholeForClassificationEditingSuccess):
                    var unlockBoreholeForEditingSuccessMessage =
                        message.To<UnlockBoreholeForClassificationEditingSuccess>();
                    state.BoreholeLock.Success(unlockBoreholeForEditingSuccessMessage.Lock);
                    break;

                case nameof(UnlockBoreholeForClassificationEditingFailed):
                    var unlockBoreholeForEditingFailedMessage =
                        message.To<UnlockBoreholeForClassificationEditingFailed>();
                    state.BoreholeLock.Failure(unlockBoreholeForEditingFailedMessage.Exception);
                    break;

                #endregion

                #region State

                // This case is matched by a literal string rather than by nameof, and the message
                // is read as ChangeSpectralClassificationOpacity. Renaming either one means
                // checking this label by hand.
                case "ChangeSpectralMaskOpacity":
                    ChangeSpectralClassificationOpacity changeSpectralMaskOpacityMessage =
                        message.To<ChangeSpectralClassificationOpacity>();

                    state.Opacity = changeSpectralMaskOpacityMessage.Opacity;

                    break;

                case nameof(ChangeSpectralClassificationBackgroundColor):
                    ChangeSpectralClassificationBackgroundColor changeBackgroundColorMessage =
                        message.To<ChangeSpectralClassificationBackgroundColor>();

                    state.BlackBackground = changeBackgroundColorMessage.BlackBackground;

                    break;

                #endregion

                #region Other Actions

                case nameof(DeselectAllMineralGroupsMessage):
                    // Clears the mineral selection together with the class numbers of the selected
                    // minerals. Numbers that were selected outside those minerals stay selected.
                    var deselectedClassificationMappings = new MvxObservableCollection<EditableMineralClassMappingDisplay>(state.SelectedClassificationMappings.Object);
                    var deselectedClassNumbers = new List<ClassNumber>(state.SelectedClassNumbers.Object);
                    DeselectAllMinerals(deselectedClassificationMappings, deselectedClassNumbers);
                    state.SelectedClassificationMappings.Success(deselectedClassificationMappings);
                    state.SelectedClassNumbers.Success(deselectedClassNumbers);
                    break;

                case nameof(ShowSpectralClassificationMessage):
                    ShowSpectralClassificationMessage showSpectralClassificationMessage =
                        message.To<ShowSpectralClassificationMessage>();

                    state.ShowClassification = showSpectralClassificationMessage.IsSpectralClassificationActive;

                    break;

                case nameof(TabControlSelectedMessage):
                    TabControlSelectedMessage tabControlSelectedMessage = message.To<TabControlSelectedMessage>();
                    state.SelectedTabControl = tabControlSelectedMessage.SelectedSpectralTabItem;
                    // this updates the view to invalidate what was selected before if we're clicking on classNumbers, and vice versa
                    if (state.SelectedTabControl == SpectralTabItem.EditTabItem)
                    {
                        state.SelectedClassNumbers.Success(state.SelectedClassNumbers.Object);
                    }
                    else
                    {
                        state.SelectedClassificationMappings.Success(state.SelectedClassificationMappings.Object);
                    }

                    break;


                case nameof(RemoveEmptyMineralGroupsMessage):
                    // This removes empty mineral groups from the list.
                    var removeMineralGroups =
                        new SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>(state.EditableMineralClassMappings
                            .Object);

                    var cloneRemoveMineralGroups =
                        new MvxObservableCollection<EditableMineralClassMappingDisplay>(state
                            .SelectedClassificationMappings.Object);

                    foreach (KeyValuePair<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>
                        keyValuePair in removeMineralGroups)
                    {
                        SpectralClassificationFilter _ = keyValuePair.Key;
                        MvxObservableCollection<EditableMineralClassMappingDisplay> mineralMaps = keyValuePair.Value;

                        // ToList takes a snapshot of the empty groups first, so removing them from
                        // mineralMaps inside the loop does not disturb the Where enumeration.
                        // Every filter is swept, not only the selected one. Each removed group is
                        // also taken out of the selection copy.
                        foreach (EditableMineralClassMappingDisplay mineral in mineralMaps.Where(x =>
                            x.ClassNumbers.Count == 0).ToList())
                        {
                            mineralMaps.Remove(mineral);
                            if (cloneRemoveMineralGroups.Contains(mineral))
                                cloneRemoveMineralGroups.Remove(mineral);
                        }
                    }

                    state.EditableMineralClassMappings.Success(removeMineralGroups);
                    state.SelectedClassificationMappings.Success(cloneRemoveMineralGroups);

                    break;

                case nameof(SelectAllMineralGroupsMessage):
                    var removeSelectAllMineralGroups = new MvxObservableCollection<EditableMineralClassMappingDisplay>(state.SelectedClassificationMappings.Object);
                    var selectedClassNumberss2 = new List<ClassNumber>(state.SelectedClassNumbers.Object);
                    var editableMineralClassMappingsss =
                        new SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>(state.EditableMineralClassMappings.Object);

                    SpectralClassificationFilter selectedSpectralClassificationFilterrr =
                        state.SelectedSpectralClassificationFilter.Object;

                    // GetRange supplies the current filter's groups. When it returns null, the
                    // branch returns at once, so nothing is deselected and nothing is published.
                    MvxObservableCollection<EditableMineralClassMappingDisplay> hasDataItems =
                        editableMineralClassMappingsss.GetRange(selectedSpectralClassificationFilterrr);

                    if (hasDataItems == null)
                        return state;

                    DeselectAllMinerals(removeSelectAllMineralGroups, selectedClassNumberss2);
                    // HasData.HasValue picks every group whose HasData is set, whether it is true
                    // or false. Groups whose HasData is null stay unselected. Example: three
                    // groups with HasData true, false and null give two selected groups.
                    foreach (EditableMineralClassMappingDisplay t in hasDataItems.Where(x => x.HasData.HasValue))
                    {
                        t.IsSelected = true;
                        removeSelectAllMineralGroups.Add(t);
                    }

                    // The dictionary copy is published even though only the IsSelected flags on
                    // its displays changed.
                    state.EditableMineralClassMappings.Success(editableMineralClassMappingsss);
                    state.SelectedClassificationMappings.Success(removeSelectAllMineralGroups);
                    state.SelectedClassNumbers.Success(selectedClassNumberss2);
                    break;
                
                case nameof(ExpandMineralGroupsMessage):
                    state.AreMineralsExpanded = true;
                    // AreMineralsExpanded is set before the null check, so it changes even when no
                    // groups exist yet. When groups do exist, IsExpanded changes on every group of
                    // every filter. Collapse below follows the same order.
                    var expandedMineralGroups = state.EditableMineralClassMappings.Object?.Values;
                    if (expandedMineralGroups == null)
                        break;
                    foreach (MvxObservableCollection<EditableMineralClassMappingDisplay> mineralGroups in expandedMineralGroups)
                    {
                        foreach (EditableMineralClassMappingDisplay mineralGroup in mineralGroups)
                        {
                            mineralGroup.IsExpanded = true; 
                        }
                    }
                    break;

                case nameof(CollapseMineralGroupsMessage):
                    state.AreMineralsExpanded = false;
                    var collapsedMineralGroups = state.EditableMineralClassMappings.Object?.Values;
                    if (collapsedMineralGroups == null)
                        break;
                    foreach (MvxObservableCollection<EditableMineralClassMappingDisplay> mineralGroups in collapsedMineralGroups)
                    {
                        foreach (EditableMineralClassMappingDisplay mineralGroup in mineralGroups)
                        {
                            mineralGroup.IsExpanded = false;
                        }
                    }
                    break;
                #endregion

                #region clear state

                #region complex product actions

                case nameof(DeleteSelectedProductsActionStarted):
                    state.SelectedDownStreamProducts.Start(UpdateActivity.Delete);
                    break;
                case nameof(DeleteSelectedProductsActionSuccess):
                    message.To<DeleteSelectedProductsActionSuccess>();
                    state.SelectedDownStreamProducts.Success(null);
                    break;
                case nameof(DeleteSelectedProductsActionFailure):
                    var deleteSelectedProductsActionFailureMessage =
                        message.To<DeleteSelectedProductsActionFailure>();
                    state.SelectedDownStreamProducts.Failure(deleteSelectedProductsActionFailureMessage.Exception);

                    break;

                #endregion

                case nameof(ClearSpectralClassificationErrors):
                    // Error clearing covers each single wrapper listed here, plus every entry of
                    // the two keyed collections that follow.
                    state.SelectedSpectralClassificationFilter.ClearException();
                    state.EditableMineralClassMappings.ClearException();
                    state.ClassificationMappings.ClearException();
                    state.BoreholeLock.ClearException();
                    state.MineralGroup.ClearException();
                    state.SelectedDownStreamProducts.ClearException();
                    state.UnsavedMineralClassMappings.ClearException();
                    state.SelectedClassNumbers.ClearException();
                    state.SelectedClassificationMappings.ClearException();

                    foreach (KeyValuePair<SpectralClassificationFilter, UpdateObject<object>> keyValuePair in
                        state.ConfigureMineralClassMappingsLibraryData)
                    {
                        keyValuePair.Value.ClearException();
                    }
                    foreach (Dictionary<MultiSomClassGroup, UpdateObject<object>> updateObjects in state
                        .BoxSpectralData.Values)
                    {
                        // Each box's inner dictionary is copied before its wrappers are visited,
                        // so the loop walks a snapshot of that box's class group entries.
                        Dictionary<MultiSomClassGroup, UpdateObject<object>>
                            loopUpdateObjectsSpectraDataTransferObjects =
                                new Dictionary<MultiSomClassGroup, UpdateObject<object>>(updateObjects);
                        foreach (UpdateObject<object> updateObject in loopUpdateObjectsSpectraDataTransferObjects.Values)
                            updateObject.ClearException();
                    }


                    break;

                #endregion
                #region MoveHyperspectralSeriesToMineralGroupSuccess

                case nameof(MoveHyperspectralSeriesToMineralGroupSuccess):
                    MoveHyperspectralSeriesToMineralGroupSuccess
                        moveHyperspectralSeriesToMineralGroupSuccess =
                            message.To<MoveHyperspectralSeriesToMineralGroupSuccess>();
                    // The move and transfer results arrive as whole dictionaries and replace
                    // EditableMineralClassMappings. Neither branch touches the selection
                    // collections.
                    state.EditableMineralClassMappings.Success(moveHyperspectralSeriesToMineralGroupSuccess.Result);
                    break;

                #endregion
                #region TransferAllClassesInMineralGroupsIntoMineralGroupSuccess

                case nameof(TransferAllClassesInMineralGroupsIntoMineralGroupSuccess):
                    TransferAllClassesInMineralGroupsIntoMineralGroupSuccess
                        transferAllClassesInMineralGroupsIntoMineralGroupSuccess =
                            message.To<TransferAllClassesInMineralGroupsIntoMineralGroupSuccess>();
                    state.EditableMineralClassMappings.Success(transferAllClassesInMineralGroupsIntoMineralGroupSuccess
                        .Result);
                    break;

                #endregion

                #region borehole chain

                case nameof(LoadBoreholeChainStarted):
                    state.DetailsChainLoader.Start(UpdateActivity.Fetch);
                    break;

                case nameof(LoadBoreholeChainSuccess):
                    LoadBoreholeChainSuccess loadBoreholeChainSuccess =
                        message.To<LoadBoreholeChainSuccess>();
                    state.DetailsChainLoader.Success(loadBoreholeChainSuccess.Result);
                    break;

                case nameof(LoadBoreholeChainFailure):
                    LoadBoreholeChainFailure loadBoreholeChainFailure = message.To<LoadBoreholeChainFailure>();
                    state.DetailsChainLoader.Failure(loadBoreholeChainFailure.Exception);
                    break;

                #endregion

                case nameof(ApplyClassificationMappingsMessage):
                    ApplyClassificationMappingsMessage applyClassificationMappingsMessage =
                        message.To<ApplyClassificationMappingsMessage>();
                    // Applied mappings go straight into Success with no Start before them, so this
                    // change records no fetch or save activity on the wrapper.
                    state.ClassificationMappings.Success(applyClassificationMappingsMessage.ClassificationMappings);
                    break;

                case nameof(SelectMineralGroupsFromProjectMineralsSuccess):
                    SelectMineralGroupsFromProjectMineralsSuccess selectMineralGroupsFromProjectMineralsSuccess =
                        message.To<SelectMineralGroupsFromProjectMineralsSuccess>();

                    MvxObservableCollection<EditableMineralClassMappingDisplay> cloneList =
                        new MvxObservableCollection<EditableMineralClassMappingDisplay>(state
                            .SelectedClassificationMappings.Object);

                    List<ClassNumber> selectedCloneClassNumbers =
                        new List<ClassNumber>(state
                            .SelectedClassNumbers.Object);

                    // Replaces the whole mineral selection with the given minerals. Any class
                    // numbers inside the previously selected minerals are deselected first.
                    SelectMultipleMineralLegendDisplay(cloneList, selectedCloneClassNumbers,
                        selectMineralGroupsFromProjectMineralsSuccess.Minerals);

                    state.SelectedClassificationMappings.Success(cloneList);
                    state.SelectedClassNumbers.Success(selectedCloneClassNumbers);
                    break;


            }

            return state;
        }

        #endregion


        #region private helper methods

        // deselects every mineral display and every class number within it.
        private static void DeselectAllMinerals(
            MvxObservableCollection<EditableMineralClassMappingDisplay> selectedClassificationMappings,
            List<ClassNumber> selectedClassNumbers)
        {
            // Only class numbers that belong to a selected mineral are removed from
            // selectedClassNumbers. A number selected on its own, outside every selected mineral,
            // stays in the list. Example: with A{1,2} selected and numbers {2,9} selected, the
            // mineral list ends up empty and the numbers are {9}.
            foreach (EditableMineralClassMappingDisplay mineral in selectedClassificationMappings)
            {
                DeselectEditableMineralClassMappingDisplay(selectedClassNumbers, mineral);
            }

            // Clear runs only after the loop, so the foreach never sees the collection change
            // while it is enumerating.
            selectedClassificationMappings.Clear();
        }

        // deselects a particular mineral display and every class number within it.
        private static void DeselectEditableMineralClassMappingDisplay(List<ClassNumber> selectedClassNumbers,
            EditableMineralClassMappingDisplay mineral)
        {
            mineral.IsSelected = false;
            // Flags are reset only for numbers that were in the selection list. A number in this
            // mineral that was not selected keeps its flags as they are.
            foreach (ClassNumber classNumber in mineral.ClassNumbers)
            {
                if (selectedClassNumbers.Contains(classNumber))
                {
                    selectedClassNumbers.Remove(classNumber);
                    classNumber.IsSelected = false;
                }
            }
        }

        // selects a mineral group in the ClassificationMappings display.
        private static void SelectMineralLegendDisplay(
            MvxObservableCollection<EditableMineralClassMappingDisplay> selectedClassificationMappings,
            List<ClassNumber> selectedClassNumbers, EditableMineralClassMappingDisplay mineral)
        {
            // Any previous mineral selection is cleared before this mineral is added, so the
            // result is exactly one selected mineral.
            DeselectAllMinerals(selectedClassificationMappings, selectedClassNumbers);
            mineral.IsSelected = true;
            selectedClassificationMappings.Add(mineral);
        }

        /// <summary>
        ///     Deselects all minerals, then selects each of the given minerals.
        /// </summary>
        private static void SelectMultipleMineralLegendDisplay(
            MvxObservableCollection<EditableMineralClassMappingDisplay> selectedClassificationMappings,
            List<ClassNumber> selectedClassNumbers, IEnumerable<EditableMineralClassMappingDisplay> minerals)
        {
            DeselectAllMinerals(selectedClassificationMappings, selectedClassNumbers);
            foreach (EditableMineralClassMappingDisplay mineral in minerals)
            {
                mineral.IsSelected = true;
                selectedClassificationMappings.Add(mineral);
            }
        }



        // either adds or removes a mineral from the ClassificationMappings display.
        private static void AddMineralLegendDisplay(
            MvxObservableCollection<EditableMineralClassMappingDisplay> selectedClassificationMappings,
            List<ClassNumber> selectedClassNumbers, EditableMineralClassMappingDisplay mineral)
        {

            // Contains decides between add and remove, so calling this twice with the same display
            // selects it and then deselects it. Removing also drops the mineral's class numbers
            // from the selection. Adding leaves the selection state of its class numbers
            // untouched.
            if (selectedClassificationMappings.Contains(mineral))
            {
                selectedClassificationMappings.Remove(mineral);
                DeselectEditableMineralClassMappingDisplay(selectedClassNumbers, mineral);
            }
            else
            {
                mineral.IsSelected = true;
                selectedClassificationMappings.Add(mineral);
            }
        }

        /// <summary>
        /// Resets IsSelected and ShadowSelected on every listed number and empties the list. It
        /// also drops the state's shadow reference and turns off that number's flag, even when the
        /// shadow number was not in the list.
        /// </summary>
        private static void DeselectAllClassNumbers(SpectralClassificationState state,
            List<ClassNumber> selectedClassNumbers)
        {
            foreach (var classNumber in selectedClassNumbers)
            {
                classNumber.IsSelected = false;
                classNumber.ShadowSelected = false;
            }

            selectedClassNumbers.Clear();
            if (state.ShadowSelectedClassNumber != null)
            {
                state.ShadowSelectedClassNumber.ShadowSelected = false;
                state.ShadowSelectedClassNumber = null;
            }

        }

        /// <summary>
        /// Makes classNumber the only selected number. Along the way, DeselectAllClassNumbers
        /// clears the state's shadow number as well.
        /// </summary>
        private static void SelectThisClassNumber(SpectralClassificationState state,
            List<ClassNumber> selectedClassNumbers, ClassNumber classNumber)
        {
            DeselectAllClassNumbers(state, selectedClassNumbers);
            classNumber.IsSelected = true;
            selectedClassNumbers.Add(classNumber);
        }

        /// <summary>
        /// Toggles classNumber in the list and keeps its IsSelected flag in step. A null number
        /// returns before anything changes, so the current shadow number survives.
        /// </summary>
        private static void FullAddRemoveClassNumber(SpectralClassificationState state,
            List<ClassNumber> selectedClassNumbers,
            ClassNumber
                classNumber
        )
        {
            if (classNumber == null)
                return;

            if (selectedClassNumbers.Contains(classNumber))
            {
                classNumber.IsSelected = false;
                selectedClassNumbers.Remove(classNumber);
            }
            else
            {
                selectedClassNumbers.Add(classNumber);
                classNumber.IsSelected = true;
            }

            // After either branch, the toggled number loses its shadow mark and the state stops
            // holding a shadow number.
            classNumber.ShadowSelected = false;
            state.ShadowSelectedClassNumber = null;
        }

        /// <summary>
        /// Moves the shadow mark. The old shadow number's flag is turned off before the new number
        /// becomes ShadowSelectedClassNumber with its flag on. The selection list is not touched.
        /// </summary>
        private static void ShadowAddClassNumber(SpectralClassificationState state, ClassNumber classNumber)
        {
            if (state.ShadowSelectedClassNumber != null)
                state.ShadowSelectedClassNumber.ShadowSelected = false;
            state.ShadowSelectedClassNumber = classNumber;
            state.ShadowSelectedClassNumber.ShadowSelected = true;
        }

        /// <summary>
        /// Example: selected mineral A holds {1,2,5}, the selected numbers are {2}, the shadow
        /// number is 5 and the target B holds {7}. A becomes {1} and B gains 2 and 5. Duplicates
        /// across the filter's groups are then resolved, and groups left empty with a class-mineral
        /// title are removed.
        /// </summary>
        private static void MoveSelectedClassNumbersIntoMineralLegend
            (MvxObservableCollection<EditableMineralClassMappingDisplay> selectedClassificationMappings,
                List<ClassNumber> selectedClassNumbers, SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>> editableMineralClassMappings,
                ClassNumber shadowSelectedClassNumber, SpectralClassificationFilter selectedSpectralClassificationFilter,
                EditableMineralClassMappingDisplay mineral)
        {
            // Remove the selected class numbers and the shadow number from the selected minerals.
            RemoveAllSelectedClassNumbers(selectedClassificationMappings, selectedClassNumbers,
                shadowSelectedClassNumber);

            // Now that those are removed, we can add back class numbers and it won't have to promote
            // the shadow number to prevent removing the same class from different mineral groups.
            AddAllSelectedClassNumbersToMineralLegend(selectedClassNumbers, mineral, shadowSelectedClassNumber);

            // Sanitizing runs after the numbers are placed, so the target's numbers are compared
            // with every other group. Removing empty groups comes last because sanitizing can
            // empty a group.
            SanitizeClassNumbers(editableMineralClassMappings, selectedSpectralClassificationFilter);
            RemoveEmptyClassNamedMineralGroups(selectedClassificationMappings, editableMineralClassMappings,
                selectedSpectralClassificationFilter);
        }

        /// <summary>
        /// For every pair of groups in the current filter, a number present in both is removed from
        /// the group that comes earlier in the list, so the later group keeps it. Example: with
        /// A{1,2,3}, B{2,4} and C{3}, A loses 2 and 3 and becomes {1}, while B and C are unchanged.
        /// </summary>
        private static void SanitizeClassNumbers(SafeDictionary<SpectralClassificationFilter,
                MvxObservableCollection<EditableMineralClassMappingDisplay>>
            editableMineralClassMappings, SpectralClassificationFilter selectedSpectralClassificationFilter)
        {
            SpectralClassificationFilter currentFilter = selectedSpectralClassificationFilter;
            var editableMineralClassMapping = editableMineralClassMappings[currentFilter];
            for (var h = 0;
                h < editableMineralClassMapping.Count - 1;
                h++)
            {
                EditableMineralClassMappingDisplay mineralMap = editableMineralClassMapping[h];
                for (var j = h + 1;
                    j < editableMineralClassMapping.Count;
                    j++)
                    foreach (ClassNumber classNumber in editableMineralClassMapping[j].ClassNumbers)
                    {
                        // Matching uses Number, not reference, so two separate ClassNumber objects
                        // with the same value count as duplicates.
                        ClassNumber match = mineralMap.ClassNumbers.FirstOrDefault(x => x.Number == classNumber.Number);

                        if (match != null)
                            mineralMap.ClassNumbers.Remove(match);
                    }

                mineralMap.RaisePropertyChanged(() => mineralMap.ClassNumbers);
            }
        }

        /// <summary>
        /// Raises a HasData change on every group in the current filter. Groups that
        /// ShouldRemoveMineral accepts are removed from the filter's list and, when present, from
        /// the selection.
        /// </summary>
        private static void
            RemoveEmptyClassNamedMineralGroups(
                MvxObservableCollection<EditableMineralClassMappingDisplay> selectedClassificationMappings,
                SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>> editableMineralClassMappings,
                SpectralClassificationFilter selectedSpectralClassificationFilter)
        {
            SpectralClassificationFilter currentFilter = selectedSpectralClassificationFilter;
            var editableMineralClassMapping = editableMineralClassMappings[currentFilter];
            for (var j = 0;
                j < editableMineralClassMapping.Count;
                j++)
            {
                EditableMineralClassMappingDisplay editableMineralClassInternal = editableMineralClassMapping[j];
                editableMineralClassInternal.RaiseHasDataChanged();

                // If this class looks like a class mineral group and it has no class numbers
                // auto remove it from all of the spectral go-to sections of code.
                if (ShouldRemoveMineral(editableMineralClassInternal))
                {
                    editableMineralClassMapping.Remove(editableMineralClassInternal);
                    // Stepping j back after a removal makes the loop revisit the index that the
                    // next group has shifted into. Example: with [X empty, Y], X is removed at j =
                    // 0, j becomes -1, the loop increment brings it back to 0 and Y is checked.
                    j -= 1;
                    if (selectedClassificationMappings.Contains(editableMineralClassInternal))
                        selectedClassificationMappings.Remove(editableMineralClassInternal);
                }
            }
        }

        /// <summary>
        /// Strips every selected number and the shadow number from each selected mineral only.
        /// Groups that are not selected keep their copies of those numbers, and
        /// SanitizeClassNumbers later removes duplicates across groups. A null shadow number is
        /// passed straight to Contains.
        /// </summary>
        private static void RemoveAllSelectedClassNumbers(
            MvxObservableCollection<EditableMineralClassMappingDisplay> selectedClassificationMappings,
            List<ClassNumber> selectedClassNumbers, ClassNumber shadowSelectedClassNumber)
        {
            foreach (EditableMineralClassMappingDisplay mineral in selectedClassificationMappings)
            {
                foreach (ClassNumber selectedClassNumber in selectedClassNumbers)
                {
                    if (mineral.ClassNumbers.Contains(selectedClassNumber))
                        mineral.ClassNumbers.Remove(selectedClassNumber);
                }

                if (mineral.ClassNumbers.Contains(shadowSelectedClassNumber))
                    mineral.ClassNumbers.Remove(shadowSelectedClassNumber);
                mineral.RaisePropertyChanged(() => mineral.ClassNumbers);
            }
        }

        /// <summary>
        /// A group is removed only when it has no class numbers and its Title passes
        /// IsClassMineral. Empty groups with any other title stay.
        /// </summary>
        private static bool ShouldRemoveMineral(EditableMineralClassMappingDisplay mapping)
        {
            return mapping.ClassNumbers.Count == 0 && mapping.Title.IsClassMineral();
        }

        /// <summary>
        /// Selected numbers are inserted without a membership check, but the shadow number is
        /// inserted only if it is not already there. So a shadow number that was also selected is
        /// not added twice, and a null shadow number is skipped.
        /// </summary>
        private static void AddAllSelectedClassNumbersToMineralLegend(List<ClassNumber> selectedClassNumbers,
            EditableMineralClassMappingDisplay mineral, ClassNumber shadowSelectedClassNumber)
        {
            foreach (ClassNumber selectedClassNumber in selectedClassNumbers)
            {
                mineral.ClassNumbers.Insert(selectedClassNumber);
            }

            if (shadowSelectedClassNumber != null && !mineral.ClassNumbers.Contains(shadowSelectedClassNumber))
            {
                mineral.ClassNumbers.Insert(shadowSelectedClassNumber);
            }

            mineral.RaisePropertyChanged(() => mineral.ClassNumbers);
        }

        #endregion
    }
}
