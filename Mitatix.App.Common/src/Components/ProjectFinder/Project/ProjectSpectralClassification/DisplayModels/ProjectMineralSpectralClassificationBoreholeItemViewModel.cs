/*
 * Backs one borehole row in a project's spectral classification list. Its Update override reads
 * the project and borehole from the app state and fills the display fields once. It also picks the
 * box to show and turns the borehole's loading and mapping state into the Loader's messages and
 * status icon. Selecting the row starts the Loader, which was built with LoadBorehole as its
 * callback, and also dispatches a selection-change action. When loading ends or a new error
 * appears, it dispatches a loading-done message so other code can react.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Selectors;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels
{
    public class ProjectMineralSpectralClassificationBoreholeItemViewModel : MvxComponent<AppState>
    {
        IStore<AppState> _store;
        private readonly IXTADOR.Shared.Services.SpectralOperations.ISpectralFileRetriever _spectralFileRetriever;

        private string grouping;
        private string name;
        private string boxId;
        private bool hasProducts;
        private int count;
        private DateTime date;
        private string filterInfo;
        private bool hasWarnings;

        private SpectralClassificationState spectralClassificationState;
        private BoreholeQAQCState qaqcState;

        /// <summary>
        /// A new MvxCommand is built each time this property is read; running it dispatches the
        /// borehole selection action and then the message that shows the spectral classification.
        /// </summary>
        public ICommand NavigateToBoreholeCommand => new MvxCommand(NavigateToBoreholeCommandHandler);

        public string Grouping
        {
            get { return grouping; }
            private set
            {
                // The string setters compare with invariant-culture rules and return early on an
                // equal value, so bindings get no change notification when the text is the same.
                if (string.Equals(grouping, value, StringComparison.InvariantCulture)) return;
                grouping = value;
                RaisePropertyChanged(() => Grouping);
            }
        }

        public string Name
        {
            get { return name; }
            private set
            {
                if (string.Equals(name, value, StringComparison.InvariantCulture)) return;
                name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Set once in the constructor; these two ids are the keys for every selector lookup and
        /// every dispatched action in this class.
        /// </summary>
        public string ProjectId { get; }
        public string BoreholeId { get; }

        public string BoxId
        {
            get { return boxId; }
            private set
            {
                if (string.Equals(boxId, value, StringComparison.InvariantCulture)) return;
                boxId = value;
                RaisePropertyChanged(() => BoxId);
            }
        }

        public bool HasProducts
        {
            get { return hasProducts; }
            set
            {
                if (hasProducts == value) return;
                hasProducts = value;
                RaisePropertyChanged(() => HasProducts);
            }
        }

        public int Count
        {
            get { return count; }
            set
            {
                if (count == value) return;
                count = value;
                // ProductDescription is computed from Count, so its change is raised too; for
                // example Count 3 shows "3 products".
                RaisePropertyChanged(() => ProductDescription);
                RaisePropertyChanged(() => Count);
            }
        }

        public DateTime Date
        {
            get { return date; }
            set
            {
                if (DateTime.Equals(date, value)) return;
                date = value;
                // DateDescription is computed from Date, so it must be re-notified whenever Date
                // changes.
                RaisePropertyChanged(() => DateDescription);
                RaisePropertyChanged(() => Date);
            }
        }

        public string ProductDescription => $"{Count} products";

        /// <summary>
        /// Keeps only the text before the first space of Date.ToString(). That is the date part
        /// only in cultures whose default format puts a space between date and time.
        /// </summary>
        public string DateDescription => $"Updated {Date.ToString().Split(' ')[0]}";

        public string FilterInfo
        {
            get { return filterInfo; }
            set
            {
                if (string.Equals(filterInfo, value, StringComparison.InvariantCulture)) return;
                filterInfo = value;
                RaisePropertyChanged(() => FilterInfo);
            }
        }

        public bool HasWarnings
        {
            get { return hasWarnings; }
            set
            {
                if (hasWarnings == value) return;
                hasWarnings = value;
                RaisePropertyChanged(() => HasWarnings);
            }
        }

        public SmallLoaderViewModel Loader { get; }

        public SpectralClassificationState SpectralClassificationState
        {
            get { return spectralClassificationState; }
            private set
            {
                // Equals uses the state type's own equality, so an equal state object raises no
                // notification.
                if (Equals(spectralClassificationState, value)) return;
                spectralClassificationState = value;
                RaisePropertyChanged(() => SpectralClassificationState);
            }
        }

        public BoreholeQAQCState QaqcState
        {
            get { return qaqcState; }
            private set
            {
                if (Equals(qaqcState, value)) return;
                qaqcState = value;
                RaisePropertyChanged(() => QaqcState);
            }
        }

        public ProjectMineralSpectralClassificationBoreholeItemViewModel(IStore<AppState> store, IXTADOR.Shared.Services.SpectralOperations.ISpectralFileRetriever spectralFileRetriever, string projectId, string boreholeId) : base(store)
        {
            _store = store;
            _spectralFileRetriever = spectralFileRetriever;
            BoreholeId = boreholeId;
            ProjectId = projectId;

            // The Loader gets LoadBorehole as its load callback. These two messages show until
            // Update first writes the Loader's texts.
            Loader = new SmallLoaderViewModel(LoadBorehole)
            {
                LoadingMessage = "Downloading spectral classification",
                StatusMessage = "Data not downloaded"
            };
        }

        /// <summary>
        /// Set by the IsSelected setter and cleared by NotifySelectedBoreholeChanged, so a
        /// selection change produces exactly one ChangeBoreholeSelection dispatch.
        /// </summary>
        volatile bool _shouldNotifyIsSelectedChanged;

        bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Returns early on an unchanged value, so setting the same selection again neither
                // reloads nor dispatches.
                if (_isSelected == value) return;

                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
                // The flag must be set before NotifySelectedBoreholeChanged runs below, or that
                // method would dispatch nothing.
                _shouldNotifyIsSelectedChanged = true;
                RaisePropertyChanged(() => IsSelected);

                if (_isSelected)
                {
                    // Only selecting starts a load; deselecting leaves any running load alone and
                    // just reports the change.
                    LoadDetails();
                }

                NotifySelectedBoreholeChanged(_isSelected);
            }
        }

        // --------------------------- Command handlers -----------------------------

        void NavigateToBoreholeCommandHandler() {

            // Selects the borehole first, then asks for its spectral classification to be shown;
            // the last argument is true.
            Dispatch(Components.ActionsCreator.SelectBorehole(ProjectId, BoreholeId));
            Dispatch(new ShowSpectralClassificationMessage(ProjectId, BoreholeId, true));
        }

        void NotifySelectedBoreholeChanged(bool selected)
        {
            if (_shouldNotifyIsSelectedChanged)
            {
                _shouldNotifyIsSelectedChanged = false;
                // Passes this item itself along with the new selected value, so the reducer gets
                // the row object as well as the ids.
                Dispatch(Actions.ActionCreator.ChangeBoreholeSelection(ProjectId, this, selected));
            }
        }

        public void GroupingOff()
        {
            Grouping = null;
        }

        public void GroupingOn()
        {
            // Uses the upper-cased first character of Name as the group key, for example "bh12"
            // gives "B". Substring throws if Name is empty, and calling it on a null Name throws
            // as well.
            Grouping = Name.Substring(0, 1).ToUpperInvariant();
        }

        /// <summary>
        /// Set to true when LoadBorehole runs.
        /// </summary>
        volatile bool _loadStarted;


        void LoadBorehole()
        {
            _loadStarted = true;
            // Only dispatches the load chain; its progress and results come back through Update as
            // state changes.
            Dispatch(Actions.ActionCreator.LoadBoreholeChain(ProjectId, BoreholeId));
        }

        /// <summary>
        /// Guards Init so Name, Grouping and HasProducts come only from the first borehole state
        /// seen.
        /// </summary>
        volatile bool _initialized;

        private void LoadDetails()
        {
            Loader.Start();
        }

        void Init(BoreholeState borehole)
        {
            if (_initialized)
                return;

            _initialized = true;

            Name = borehole.Name;
            // Grouping is set here as well as in GroupingOn, so the row starts out grouped.
            Grouping = Name.Substring(0, 1).ToUpperInvariant();
            HasProducts = borehole.HasProducts;

            // Raised again explicitly because the setters stay silent when a value matches the
            // field.
            RaisePropertyChanged(() => Name);
            RaisePropertyChanged(() => Grouping);
            RaisePropertyChanged(() => HasProducts);
        }
        protected override void Update(AppState appState)
        {
            var project = AppStateSelectors.GetProject(appState, ProjectId);
            var borehole = AppStateSelectors.GetBorehole(appState, ProjectId, BoreholeId);

            // Nothing is updated or initialised until both the project and the borehole exist in
            // the state.
            if (borehole == null || project == null) return;

            var projectSpectralClassification = project.SpectralClassification;

            var state = borehole.SpectralClassification;

            // Reads .Object directly, so the borehole's QaqcState wrapper must be present.
            QaqcState = borehole.QaqcState.Object;

            SpectralClassificationState = state;

            Init(borehole);

            if (borehole.Boxes != null && borehole.BoxCount > 0)
            {
                // BoxId is recomputed only when the borehole has boxes and DidChange reports a new
                // LastUpdated under the "boreholeState" key. Later Update calls with the same
                // timestamp keep the old box.
                if (borehole.Boxes != null && borehole.BoxCount > 0 && DidChange(borehole.LastUpdated, "boreholeState"))
                {
                    BoxId = SpectralClassificationStateSelectors.GetFirstBoxIdWithValidClassificationGroups(appState, BoreholeId);
                }
            }

            // Stays null when no filter is selected or the filter has no configure entry.
            UpdateObject<object> configureResult = null;


            if (projectSpectralClassification.SelectedSpectralClassificationFilter.Object != null)
                state.ConfigureMineralClassMappingsLibraryData.TryGetValue(projectSpectralClassification.SelectedSpectralClassificationFilter.Object, out configureResult);

            // Picks the first box spectral data entry that is busy; a null entry counts as not
            // busy. Its status change feeds the change check below.
            var someError = state.BoxSpectralData.FirstOrDefaultInnerValue(x => x?.IsBusy ?? false);

            // True when any of these five status or update stamps changed since the last check,
            // each tracked under its own key. Only then is the loader text rebuilt.
            var hasMadeChanges =
                DidChange(new[]
                {
                        state.DetailsChainLoader.LastStatusChange("DetailsChainLoader"),
                        state.EditableMineralClassMappings.LastStatusChange("EditableMineralClassMappings"),
                        configureResult.LastStatusChange("Configure"),
                        someError.LastStatusChange("boxSpectralData"),
                        projectSpectralClassification.SelectedSpectralClassificationFilter.LastUpdated("project.SelectedSpectralClassificationFilter")
                });

            // The && means UpdateLoaderMessage runs only when something changed; its true result
            // means loading just ended or an error just appeared.
            var hasFinishedLoading = hasMadeChanges && UpdateLoaderMessage(state, projectSpectralClassification);

            if (hasFinishedLoading)
                HandleDoneLoading();
        }




        public bool UpdateLoaderMessage(SpectralClassificationState state, ProjectSpectralClassificationState project)
        {
            // Cloud is the default icon when no branch below picks a different one.
            var statusIndicators = SmallLoaderViewModel.StatusIndicators.Cloud;

            var loadingMessage = new StringBuilder();
            var errorMessage = new StringBuilder();
            var statusMessage = new StringBuilder();

            string header = null;


            // Each source adds either a loading line while busy or its exception message when it
            // failed, never both.
            if (state.DetailsChainLoader.IsBusy)
            {
                loadingMessage.AppendLine("Downloading borehole details");
            }
            else if (state.DetailsChainLoader.Exception != null)
            {
                errorMessage.AppendLine(state.DetailsChainLoader.Exception.Message);
            }


            if (state.EditableMineralClassMappings.IsBusy)
            {
                loadingMessage.AppendLine("Downloading Mineral Class Mappings");
            }
            else if (state.EditableMineralClassMappings.Exception != null)
            {
                errorMessage.AppendLine(state.EditableMineralClassMappings.Exception.Message);
            }
            else
            {
                // With a filter selected, the header is "sensor description : group title" and
                // goes above the status lines.
                if (project.SelectedSpectralClassificationFilter.Object != null)
                {
                    header = $"{project.SelectedSpectralClassificationFilter.Object.Sensor.GetDescription()} : {project.SelectedSpectralClassificationFilter.Object.ClassificationGroup.GROUPTITLE}";

                    MvxObservableCollection<EditableMineralClassMappingDisplay> value = null;
                    if (state.EditableMineralClassMappings.Object == null)
                    {
                        // The mappings are not downloaded yet, so the header is dropped and only
                        // the "not downloaded" line is shown.
                        header = null;
                        statusMessage.AppendLine("Mineral class groups are not downloaded");

                        statusIndicators = SmallLoaderViewModel.StatusIndicators.Cloud;
                    }
                    else if (state.EditableMineralClassMappings.Object.TryGetValue(project.SelectedSpectralClassificationFilter.Object, out value))
                    {
                        if (value.Count > 0)
                        {
                            // Each mapping is split three ways by HasData: true, false and null.
                            var hasDataCollection = value.Where(x => x.HasData ?? false).ToList();
                            var somePendingTransferCollection = value.Where(x => x.HasData == false).ToList();
                            var noDataCollection = value.Where(x => !x.HasData.HasValue).ToList();


                            // The checks run in order: all true, then none true, then a mix. With
                            // 5 mappings where 3 are true, 1 is false and 1 is null, the mix
                            // branch writes three lines and shows CloudQuestion.
                            if (hasDataCollection.Count == value.Count)
                            {
                                statusMessage.AppendLine($"Loaded all {value.Count} minerals:");
                                var names = string.Join(", ", hasDataCollection.Select(x => x.Title));
                                statusMessage.AppendLine(names + ".");

                                statusIndicators = SmallLoaderViewModel.StatusIndicators.CloudDone;
                            }
                            else if (hasDataCollection.Count == 0)
                            {
                                // Reached when no mapping has HasData true, so every title is
                                // listed and the icon is CloudOffOutline.
                                statusMessage.AppendLine($"Data unavailable for all {value.Count} minerals:");
                                var names = string.Join(", ", value.Select(x => x.Title));
                                statusMessage.AppendLine(names + ".");

                                statusIndicators = SmallLoaderViewModel.StatusIndicators.CloudOffOutline;
                            }
                            else
                            {
                                if (hasDataCollection.Count > 0)
                                {
                                    statusMessage.AppendLine($"Data Available for {hasDataCollection.Count} of {value.Count} minerals:");
                                    var names = string.Join(", ", hasDataCollection.Select(x => x.Title));
                                    statusMessage.AppendLine(names + ".");
                                }

                                if (somePendingTransferCollection.Count > 0)
                                {
                                    statusMessage.AppendLine($"Data Unavailable for {somePendingTransferCollection.Count} of {value.Count} minerals:");
                                    var names = string.Join(", ", somePendingTransferCollection.Select(x => x.Title));
                                    statusMessage.AppendLine(names + ".");
                                }


                                if (noDataCollection.Count > 0)
                                {
                                    statusMessage.AppendLine($"Data is Null for {noDataCollection.Count} of {value.Count} minerals:");
                                    var names = string.Join(", ", noDataCollection.Select(x => x.Title));
                                    statusMessage.AppendLine(names + ".");
                                }

                                statusIndicators = SmallLoaderViewModel.StatusIndicators.CloudQuestion;

                            }
                        }
                        else if (value.Count == 0)
                        {
                            statusMessage.AppendLine($"There are no minerals available");
                            statusIndicators = SmallLoaderViewModel.StatusIndicators.LayersOffOutline;
                        }
                    }
                    else
                    {
                        // The mappings dictionary has no entry for the selected filter.
                        statusIndicators = SmallLoaderViewModel.StatusIndicators.CloseCircle;
                        statusMessage.AppendLine($"No mineral class groups available for filter");
                    }

                    UpdateObject<object> update;
                    if (project.SelectedSpectralClassificationFilter.Object != null)
                    {
                        if (state.ConfigureMineralClassMappingsLibraryData.TryGetValue(project.SelectedSpectralClassificationFilter.Object, out update))
                        {
                            if (update.IsBusy)
                                loadingMessage.AppendLine($"Configuring Mineral Class Mappings Library");
                        }
                        else
                        {
                            // With no configure entry and no mapping data, the icon becomes
                            // CloudDownload. The status text is replaced rather than appended to.
                            if (statusIndicators == SmallLoaderViewModel.StatusIndicators.CloudOffOutline)
                            {
                                statusIndicators = SmallLoaderViewModel.StatusIndicators.CloudDownload;
                                statusMessage = new StringBuilder("Classification exists for filter, but no data is downloaded");
                            }
                        }

                        if (state.ConfigureMineralClassMappingsLibraryData.TryGetValue(project.SelectedSpectralClassificationFilter.Object, out update))
                        {
                            // A second lookup is made on the same dictionary. While the entry is
                            // fetching, a loading line naming the filter is added, so IsLoading
                            // stays true.
                            if (update.IsFetching())
                                loadingMessage.AppendLine("Mineral class mappings library for " + project.SelectedSpectralClassificationFilter.Object.Sensor.GetDescription() + " : " +
                                                          project.SelectedSpectralClassificationFilter.Object.ClassificationGroup.GROUPTITLE);
                            if (update.Exception != null)
                            {
                                // A missing mapping for the filter is shown as a status with
                                // CloseCircle, not as an error; any other exception goes into the
                                // error text.
                                if (update.Exception is Mitatix.App.Common.General.Exceptions.NoMineralClassMappingForFilterException)
                                {
                                    statusMessage.AppendLine(update.Exception.Message);
                                    statusIndicators = SmallLoaderViewModel.StatusIndicators.CloseCircle;
                                }
                                else
                                {
                                    errorMessage.AppendLine(update.Exception.Message);


                                }
                            }
                        }
                    }
                }
                else if (state.EditableMineralClassMappings.Object != null)
                {
                    // Reached when no filter is selected but the mappings are loaded.
                    statusMessage.AppendLine("Data is available");
                    statusIndicators = SmallLoaderViewModel.StatusIndicators.CloudBraces;
                }

            }

            // Any busy box entry adds one loading line; only the first entry with an exception
            // adds its message to the error text.
            if (state.BoxSpectralData.FirstOrDefaultInnerValue(x => x?.IsBusy ?? false) != null)
            {
                loadingMessage.AppendLine("Downloading Box Spectral Data");
            }
            var someError = state.BoxSpectralData.FirstOrDefaultInnerValue(x => x.Exception != null);
            if (someError != null)
            {
                errorMessage.AppendLine(someError.Exception.Message);
            }


            // Captured before the Loader is overwritten, so the return value can compare the old
            // state with the new.
            var wasLoading = Loader.IsLoading;
            var hadError = Loader.HasError;


            // IsLoading depends only on whether any loading line was written in this call.
            Loader.IsLoading = loadingMessage.Length > 0;
            Loader.LoadingMessage = loadingMessage.ToString();
            Loader.ErrorMessage = errorMessage.ToString();

            // When there is a header, it goes on its own line above the status text.
            Loader.StatusMessage = header == null
                ? statusMessage.ToString()
                : header + Environment.NewLine + statusMessage;
            Loader.StatusIndicator = statusIndicators;

            // True when loading was on and is now off, or when there was no error and
            // Loader.HasError is now set. An error that stays set between calls does not return
            // true again.
            return wasLoading && !Loader.IsLoading ||
                   !hadError && Loader.HasError;
        }



        private void HandleDoneLoading()
        {
            // Tells listeners that this borehole in this project has finished loading.
            Dispatch(new ProjectMineralSpectralClassificationBoreholeLoadingDoneMessage(ProjectId, BoreholeId));
        }

        public bool HasData(SpectralClassificationState state, ProjectSpectralClassificationState project, MineralGroupDisplayModel mineral)
        {
            MvxObservableCollection<EditableMineralClassMappingDisplay> value = null;
            if (project.SelectedSpectralClassificationFilter.Object != null)
            {
                if (state.EditableMineralClassMappings.Object?.TryGetValue(project.SelectedSpectralClassificationFilter.Object, out value) ?? false)
                {
                    // True only when a filter is selected and its mappings are loaded. At least
                    // one mapping with the same Title as the mineral must also have HasData true;
                    // in every other case the result is false.
                    return value.FirstOrDefault(x => x.Title == mineral.Title && (x.HasData ?? false)) != null;
                }
            }

            return false;
        }



    }
}
