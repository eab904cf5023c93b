/*
 * Runs the spectral classification side panel. It plots reflectance series on a wavelength graph
 * and mirrors the borehole's spectral classification state from the AppState store. Each store
 * update enters through Update. Update calls Initialize(AppState) to capture the project, borehole
 * and box ids, then refreshes the sensor and group lists, the plotted series, the lock, the
 * loader, the upload text and the error text from that state. User choices such as sensor, group
 * and tab are dispatched as actions and only take effect when the store sends them back. The plot
 * combines pinned box points, class or legend series, user-added library minerals and a hover
 * series. All of them share one set of range fields, which ResetData clears and
 * EnsureDataIsVisible fills again from the next series plotted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.SpectralOperations;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using Mitatix.App.Common.Components.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Selectors;
using Mitatix.App.Common.Components.Telemetry.Messages;
using Mitatix.App.Common.General;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.MvxMessages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services;
using Mitatix.App.Common.Services.Spectral;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Common.ViewModels.Actions;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using AutoMapper;
using System.Text;
using ActionCreator = Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages.ActionCreator;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification
{
    /// <summary>
    /// Inherits from MvxComponent&lt;AppState&gt;, which provides Dispatch, DidChange, AddChild and
    /// the Update override point used below. The IActionableViewModel members are MainActions,
    /// CollapsedActions, StaysOpen and ActionsChanged, which a host reads to build its action bar.
    /// </summary>
    public class ClassificationSidePanelViewModel : MvxComponent<AppState>, IActionableViewModel
    {
        #region MvxNotifyPropertyChanged members

        /// <summary>
        /// Both background colours are single shared instances. The BackgroundColor setter compares
        /// by reference, so switching between these two objects raises a change each time.
        /// </summary>
        private static IHaveColour LightBackgroundColor { get; } = new HaveColour
        {
            R = 255,
            G = 255,
            B = 255
        };

        private static IHaveColour DarkBackgroundColor { get; } = new HaveColour
        {
            R = 0,
            G = 0,
            B = 0
        };

        /// <summary>
        /// Every dispatched action is keyed on these ids. Initialize(AppState) sets them together,
        /// and only when navigation reaches a new project or borehole. In box view, Update can also
        /// move _boxId to another box.
        /// </summary>
        private string _projectId;
        private string _boreholeId;
        private string _boxId;
        /// <summary>
        /// _backgroundColor and _axisColor start on the light pair in the constructor, and
        /// DarkBackground switches both together.
        /// </summary>
        private IHaveColour _backgroundColor;
        private string _axisColor;
        private string _projectName;
        /// <summary>
        /// The axis colours are passed to the view as colour strings, and DarkBackground picks one
        /// of the two in step with the background.
        /// </summary>
        private static string LightAxisColor { get; } = "#11222222";
        private static string DarkAxisColor { get; } = "#88DDDDDD";
        private string _boreholeName;
        private string _boxName;
        /// <summary>
        /// Only GetBoxId sets this. It is true when navigation names a box. It decides the
        /// telemetry scene names, whether lock polling and upload messages run, and whether hover
        /// and click events on the box respond.
        /// </summary>
        private bool _isInBoxView;
        private Action _actionsChanged;
        /// <summary>
        /// These child panels are created in Start rather than in the constructor, and each one is
        /// registered with AddChild so it shares this component's lifecycle.
        /// </summary>
        private ClassificationEditSidePanelViewModel _editClassification;
        private ClassificationPreviewSidePanelViewModel _previewClassification;

        public string ProjectName
        {
            get { return _projectName; }
            private set
            {
                if (string.Equals(_projectName, value) )
                    return;
                _projectName = value;
                RaisePropertyChanged(() => ProjectName);
            }
        }

        public string BoreholeName
        {
            get { return _boreholeName; }
            private set
            {
                if (string.Equals(_boreholeName, value) )
                    return;
                _boreholeName = value;
                RaisePropertyChanged(() => BoreholeName);
            }
        }

        public string BoxName
        {
            get { return _boxName; }
            private set
            {
                if (string.Equals(_boxName, value) )
                    return;
                _boxName = value;
                RaisePropertyChanged(() => BoxName);
            }
        }

        /// <summary>
        /// A new range is built on each read from the current limits. After ResetData the limits
        /// are double.MinValue and double.MaxValue until a series with wavelengths sets real ones.
        /// </summary>
        public ReportRange WavelengthRangeLimit
        {
            get
            {
                return new ReportRange
                {
                    From = _minWaveLength,
                    To = _maxWaveLength
                };
            }
        }

        public ReportRange VisibleRange
        {
            get
            {
                return new ReportRange
                {
                    From = VisibleStartX,
                    To = VisibleEndX
                };
            }
            // This setter writes the fields directly and skips the clamping, tick step and Y limit
            // work that VisibleStartX and VisibleEndX perform. It only updates the zoom state.
            set
            {
                // A null range resets to the full wavelength limits.
                if (Equals(VisibleRange, value))
                    return;
                // Example: a range of 500..2000 sets the window to exactly 500..2000, even if that
                // lies outside the limits, because nothing here clamps it.
                _visibleStartX = value?.From ?? _minWaveLength;
                _visibleEndX = value?.To ?? _maxWaveLength;

                UpdateIsZoomed();

                RaisePropertyChanged(() => VisibleRange);
            }
        }

        /// <summary>
        /// The constructor fills both collections once. MainActions holds only the zoom-to-full
        /// action, and every other action goes into CollapsedActions.
        /// </summary>
        public ObservableCollection<object> MainActions { get; }
        public ObservableCollection<object> CollapsedActions { get; }
        public bool StaysOpen => true;
        public Action ActionsChanged
        {
            get { return _actionsChanged; }
            set
            {
                if (Equals(_actionsChanged, value))
                    return;
                _actionsChanged = value;
                RaisePropertyChanged(() => ActionsChanged);
            }
        }

        public ClassificationEditSidePanelViewModel EditClassification
        {
            get { return _editClassification; }
            private set
            {
                if (Equals(_editClassification, value))
                    return;
                _editClassification = value;
                RaisePropertyChanged(() => EditClassification);
            }
        }

        public ClassificationPreviewSidePanelViewModel PreviewClassification
        {
            get { return _previewClassification; }
            private set
            {
                if (Equals(_previewClassification, value))
                    return;
                _previewClassification = value;
                RaisePropertyChanged(() => PreviewClassification);
            }
        }

        private ClassificationMineralGroupSidePanelViewModel _mineralGroupClassification;
        public ClassificationMineralGroupSidePanelViewModel MineralGroupClassification
        {
            get { return _mineralGroupClassification; }
            private set
            {
                if (Equals(_mineralGroupClassification, value)) return;
                _mineralGroupClassification = value;
                RaisePropertyChanged(() => MineralGroupClassification);
            }
        }

        private ClassificationMineralGroupCreatorSidePanelViewModel _mineralGroupCreator;
        public ClassificationMineralGroupCreatorSidePanelViewModel MineralGroupCreator
        {
            get { return _mineralGroupCreator; }
            private set
            {
                if (Equals(_mineralGroupCreator, value)) return;
                _mineralGroupCreator = value;
                RaisePropertyChanged(() => MineralGroupCreator);
            }
        }

        private ClassificationProductsSidePanelViewModel _deleteClassificationProducts;
        public ClassificationProductsSidePanelViewModel DeleteClassificationProducts
        {
            get { return _deleteClassificationProducts; }
            private set
            {
                if (Equals(_deleteClassificationProducts, value)) return;
                _deleteClassificationProducts = value;
                RaisePropertyChanged(() => DeleteClassificationProducts);
            }
        }

        private ClassificationQaqcSidePanelViewModel _qaqc;
        public ClassificationQaqcSidePanelViewModel Qaqc
        {
            get { return _qaqc; }
            private set
            {
                if (Equals(_qaqc, value)) return;
                _qaqc = value;
                RaisePropertyChanged(() => Qaqc);
            }
        }

        /// <summary>
        /// UpdateSelectedTabControlItem sets this from the store. Each Is...TabItemSelected getter
        /// compares against this one value, so all six flags are raised together to keep
        /// radio-style tab bindings consistent.
        /// </summary>
        private SpectralTabItem _selectedTabControlItem;
        public SpectralTabItem SelectedTabControlItem
        {
            get { return _selectedTabControlItem; }
            set
            {
                if (_selectedTabControlItem == value) return;
                _selectedTabControlItem = value;

                RaisePropertyChanged(() => IsPreviewTabItemSelected);
                RaisePropertyChanged(() => IsEditTabItemSelected);
                RaisePropertyChanged(() => IsAddMineralGroupTabItemSelected);
                RaisePropertyChanged(() => IsMineralGroupMixingTabItemSelected);
                RaisePropertyChanged(() => IsQaQcTabItemSelected);
                RaisePropertyChanged(() => IsProductsTabItemSelected);
                RaisePropertyChanged(() => SelectedTabControlItem);
            }
        }

        /// <summary>
        /// Setting the flag to true does not change SelectedTabControlItem. It dispatches
        /// TabControlSelected and waits for the store's answer to come back through Update. Setting
        /// it to false dispatches nothing and only re-raises the property, so a tab cannot be
        /// deselected locally.
        /// </summary>
        public bool IsPreviewTabItemSelected
        {
            get { return SelectedTabControlItem == SpectralTabItem.PreviewTabItem; }
            set
            {
                if (IsPreviewTabItemSelected == value) return;
                if (value)
                {
                    Dispatch(ActionCreator.TabControlSelected(_projectId, _boreholeId, SpectralTabItem.PreviewTabItem));
                }
                RaisePropertyChanged(() => IsPreviewTabItemSelected);
            }
        }

        /// <summary>
        /// Works like the Preview flag. Selecting the Edit tab also makes Update plot selected
        /// class numbers instead of mineral legends.
        /// </summary>
        public bool IsEditTabItemSelected
        {
            get { return SelectedTabControlItem == SpectralTabItem.EditTabItem; }
            set
            {
                if (IsEditTabItemSelected == value) return;
                if (value)
                {
                    Dispatch(ActionCreator.TabControlSelected(_projectId, _boreholeId, SpectralTabItem.EditTabItem));
                }
                RaisePropertyChanged(() => IsEditTabItemSelected);
            }
        }

        /// <summary>
        /// Works like the Preview flag, for the tab used to add a mineral group.
        /// </summary>
        public bool IsAddMineralGroupTabItemSelected
        {
            get { return SelectedTabControlItem == SpectralTabItem.AddMineralGroupTabItem; }
            set
            {
                if (IsAddMineralGroupTabItemSelected == value) return;
                if (value)
                {
                    Dispatch(ActionCreator.TabControlSelected(_projectId, _boreholeId,
                            SpectralTabItem.AddMineralGroupTabItem));
                }
                RaisePropertyChanged(() => IsAddMineralGroupTabItemSelected);
            }
        }

        /// <summary>
        /// Works like the Preview flag, for the mineral group mixing tab.
        /// </summary>
        public bool IsMineralGroupMixingTabItemSelected
        {
            get { return SelectedTabControlItem == SpectralTabItem.MineralGroupMixingTabItem; }
            set
            {
                if (IsMineralGroupMixingTabItemSelected == value) return;
                if (value)
                {
                    Dispatch(ActionCreator.TabControlSelected(_projectId, _boreholeId, SpectralTabItem.MineralGroupMixingTabItem));
                }
                RaisePropertyChanged(() => IsMineralGroupMixingTabItemSelected);
            }
        }

        /// <summary>
        /// Works like the Preview flag, for the QA/QC tab.
        /// </summary>
        public bool IsQaQcTabItemSelected
        {
            get { return SelectedTabControlItem == SpectralTabItem.QaQcTabItem; }
            set
            {
                if (IsQaQcTabItemSelected == value) return;
                if (value)
                {
                    Dispatch(ActionCreator.TabControlSelected(_projectId, _boreholeId,SpectralTabItem.QaQcTabItem));
                }
                RaisePropertyChanged(() => IsQaQcTabItemSelected);
            }
        }
        
        /// <summary>
        /// Works like the Preview flag. Whether deletion is actually offered on this tab is decided
        /// separately by CanDeleteProducts.
        /// </summary>
        public bool IsProductsTabItemSelected
        {
            get { return SelectedTabControlItem == SpectralTabItem.ProductsTabItem; }
            set
            {
                if (IsProductsTabItemSelected == value) return;
                if (value)
                {
                    Dispatch(ActionCreator.TabControlSelected(_projectId, _boreholeId, SpectralTabItem.ProductsTabItem));
                }
                RaisePropertyChanged(() => IsProductsTabItemSelected);
            }
        }

        /// <summary>
        /// Product deletion is offered only for the listed file type ids.
        /// </summary>
        public bool CanDeleteProducts
        {
            // The value is computed on every read, so the selected group setter,
            // UpdateFilterSelection and UpdateSelectedTabControlItem raise it whenever its inputs
            // may have changed. With no selected group the answer is false.
            get
            {
                if (SelectedClassificationGroup == null)
                {
                    return false;
                }

                switch (SelectedClassificationGroup.ClassificationGroup.LIB_FILETYPEID)
                {
                    case 338:
                    case 386:
                    case 1328:
                    case 1335:
                    case 1342:
                    case 1349:
                    case 1356:
                    case 1363:
                    case 1370:
                    case 1377:
                    case 1384:
                        {
                            return true;
                        }
                    default:
                        {
                            return false;
                        }
                }
            }
        }

        /// <summary>
        /// Every read of this property builds a new MvxCommand.
        /// </summary>
        public ICommand DismissErrorMessageCommand => new MvxCommand(DismissErrorMessage);

        private void DismissErrorMessage()
        {
            // ErrorMessage is not cleared here. It is rebuilt from state by UpdateErrorMessage on
            // the next Update.
            Dispatch(new ClearSpectralClassificationErrors(_boreholeId));
        }

        private string _selectText;
        public string SelectText
        {
            get { return _selectText; }
            private set
            {
                if (string.Equals(_selectText, value) )
                    return;
                _selectText = value;
                RaisePropertyChanged(() => SelectText);
            }
        }

        /// <summary>
        /// True only when nothing is plotted (no pinned, class, library or hover series) and the
        /// loader is idle. UpdateSelectText then chooses which prompt to show.
        /// </summary>
        public bool ShowSelectText => AllSpectralSeries.Count() == 0 && !Loader.IsLoading;

        /// <summary>
        /// Finds the downloaded class group that matches both the selected sensor and the SOM
        /// level. The result is null until both are chosen, or when no group matches. The same
        /// object is the key into _jobs.
        /// </summary>
        private MultiSomClassGroupState SelectedBoxMultiSom
        {
            get
            {
                // The field is read into a local, so the null check and the query work on the same
                // list even if an update replaces the field.
                var multiSomClassGroups = _multiSomClassGroups;
                if (multiSomClassGroups == null)
                    return null;

                return multiSomClassGroups.FirstOrDefault(x => x.Sensor == SelectedSensor?.Sensor && x.SomLevel == SelectedBoxClassificationGroup?.SomLevel);
            }
        }

        /// <summary>
        /// The constructor builds collections, loaders, subscriptions and actions but dispatches
        /// nothing. Requests begin once Initialize(AppState) runs with a project and borehole.
        /// </summary>
        public ClassificationSidePanelViewModel(ISpectralFileRetriever spectralFileRetriever, IClassMeanLibraryRetriever boxLibraryRetriever, IMvxMessenger messenger, IMvxViewModelLoader viewModelLoader, IConnectivityWatcher connectivity, ISpectralImageExporter exporter, IStore<AppState> store)
            : base(store)
        {
            MainActions = new ObservableCollection<object>();
            CollapsedActions = new ObservableCollection<object>();
            _selectedBoxSpectralData = new List<HyperspectralSeries>();
            _selectedMineralGroupSpectralData = new List<HyperspectralSeries>();
            _addedLibraryData = new List<HyperspectralSeries>();
            _colorAllocator = new SpectralColorAllocator();
            // With this flag set, the first series plotted takes the wavelength limits. The range
            // fields keep their default zero values until ResetData sets them.
            _mustSetRangeData = true;
            _fileTypeAliases = Enumerable.Empty<FileTypeAlias>();
            // Holds one download job per class group state, which DownloadSelectedBoxMultiSomData
            // uses to avoid queuing a second download for the same group.
            _jobs = new SafeDictionary<MultiSomClassGroupState, DownloadSpectralDataForClassGroup>();

            _backgroundColor = LightBackgroundColor;
            _axisColor = LightAxisColor;
            _spectralFileRetriever = spectralFileRetriever;
            _boxLibraryRetriever = boxLibraryRetriever;
            _viewModelLoader = viewModelLoader;
            _connectivity = connectivity;
            _messenger = messenger;
            _exporter = exporter;
            _store = store;

            // Loader covers the whole panel and retries through LoadBoxLibraryInfo. BoxLoader is
            // separate: it reflects and starts the download of the selected box class group
            // through DownloadSelectedBoxMultiSomData.
            Loader = new LoaderViewModel(LoadBoxLibraryInfo)
            {
                LoadingMessage = "Loading spectral information..."
            };

            ClassificationGroups = new ObservableCollection<ClassificationGroupDisplayModel>();
            Sensors = new ObservableCollection<SensorDisplayModel>();

            BoxLoader = new LoaderViewModel(DownloadSelectedBoxMultiSomData)
            {
                LoadingMessage = "Loading spectral information..."
            };

            // The four tokens are kept in fields so OnPause can drop them and OnResume can
            // subscribe the same handlers again.
            _spectralRangeSelected = _messenger.Subscribe<RangeSpecifiedEvent>(HandleRangeSpecified);
            _librarySelectedToken = _messenger.Subscribe<LibraryMineralSelectedMessage>(HandleLibraryMineralAdded);
            _mouseCursorToken = _messenger.Subscribe<HoverOverBoxAtPoint>(OnCursorMoved);
            _mouseClickToken = _messenger.Subscribe<PointSelectedOnBox>(OnPointSelected);

            // Permissions are read once, at construction. The export action below depends on them
            // and is not rebuilt later, while HasSpectralEditorRole is refreshed in
            // Initialize(AppState).
            var permissionSet = AppStateSelectors.GetProject(_store.State, _store.State.NavigationState.ProjectId)?.PermissionSet;

            // Each check action forwards its state to the matching property setter. That setter
            // then applies the option to the plotted series and recomputes what depends on it.
            var collapsedStateActionDarkBackground = new CheckActionViewModel
            {
                Checked = x => DarkBackground = x,
                Name = "Dark Background",
                Hint = "Changes the background to black so that light colour lines can be better seen"
            };
            CollapsedActions.Add(collapsedStateActionDarkBackground);

            var collapsedStateActionRemoveBackground = new CheckActionViewModel
            {
                Checked = x => ApplyHull = x,
                Name = "Remove Background",
                Hint = "The background removal tool applies a straight line convex hull to the data points and plots the resultant depth at that wavelength. This process does not represent the same hull quotient or background removal data that an application such as ENVI would generate."
            };
            CollapsedActions.Add(collapsedStateActionRemoveBackground);

            var collapsedStateActionReferenceGrid = new CheckActionViewModel
            {
                Checked = x => ShowReferenceGrid = x,
                Name = "Show Reference Grid",
                Hint = "This option shows the 1400,1900,2200 and 2300 wavelengths for easy reference."
            };
            CollapsedActions.Add(collapsedStateActionReferenceGrid);

            // The Normalize check action is kept in a field so HandleLibraryMineralAdded can set
            // IsChecked on it.
            _normalizeAction = new CheckActionViewModel
            {
                Checked = x => Normalize = x,
                Name = "Normalize",
                Hint = "Apply an ipsative normalisation on the graph to reduce energy effects."
            };
            CollapsedActions.Add(_normalizeAction);

            // The zoom action starts disabled. UpdateIsZoomed enables it only while the visible
            // window is narrower than the limits and some data is plotted.
            _zoomFullExtentAction = new ZoomFullExtentViewModel
            {
                IsEnabled = false,
                Command = new MvxCommand(ZoomToFullExtent),
            };
            MainActions.Add(_zoomFullExtentAction);

            // Opens SpecifyDepth, which shows the range dialog seeded with the current visible
            // window.
            var collapsedStateActionSpecifiedWavelength = new ActionViewModel
            {
                Name = "Specify Range",
                Command = new MvxCommand(SpecifyDepth),
                IsEnabled = true
            };
            CollapsedActions.Add(collapsedStateActionSpecifiedWavelength);

            // Add Library starts disabled. The VisibleStartX setter enables it once a real start
            // wavelength exists.
            _addFromLibraryAction = new ActionViewModel
            {
                Name = "Add Library",
                Command = new MvxCommand(AddFromLibrary),
                IsEnabled = false
            };
            CollapsedActions.Add(_addFromLibraryAction);

            // Spectral export is offered only to users allowed to edit classifications; otherwise
            // the action stays null.
            if (permissionSet?.CanEditSpectralClassification ?? false)
            {
                _exportHdrAndSlb = new ActionViewModel
                {
                    Name = "Export Spectral Data",
                    Command = new MvxCommand(ExportHdrAndSlb),
                    IsEnabled = false
                };
                CollapsedActions.Add(_exportHdrAndSlb);
            }
        }
        
        /// <summary>
        /// Creates the six child panels through the view model loader and registers each one with
        /// AddChild. Initialize(AppState) writes PreviewClassification.BoxId, so Start has to run
        /// before the first Update.
        /// </summary>
        public override void Start()
        {
            base.Start();
            PreviewClassification = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ClassificationPreviewSidePanelViewModel>(), null) as ClassificationPreviewSidePanelViewModel;
            AddChild(PreviewClassification);
            EditClassification = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ClassificationEditSidePanelViewModel>(), null) as ClassificationEditSidePanelViewModel;
            AddChild(EditClassification);
            MineralGroupClassification = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ClassificationMineralGroupSidePanelViewModel>(), null) as ClassificationMineralGroupSidePanelViewModel;
            AddChild(MineralGroupClassification);
            MineralGroupCreator = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ClassificationMineralGroupCreatorSidePanelViewModel>(), null) as ClassificationMineralGroupCreatorSidePanelViewModel;
            AddChild(MineralGroupCreator);
            Qaqc = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ClassificationQaqcSidePanelViewModel>(), null) as ClassificationQaqcSidePanelViewModel;
            AddChild(Qaqc);
            DeleteClassificationProducts = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ClassificationProductsSidePanelViewModel>(), null) as ClassificationProductsSidePanelViewModel;
            AddChild(DeleteClassificationProducts);
        }

        /// <summary>
        /// Hover previews are suppressed while the loader is showing info.
        /// </summary>
        private void OnCursorMoved(HoverOverBoxAtPoint cursorMoved)
        {
            if (Loader.HasInfo)
            {
                return;
            }
            ShowHoverSeriesAtPoint(cursorMoved.PercentageX, cursorMoved.PercentageY);
        }

        /// <summary>
        /// Pinning a point gives it a fixed colour, informs the box view through a pinned event,
        /// and widens the Y limits.
        /// </summary>
        private void OnPointSelected(PointSelectedOnBox selectedPoint)
        {
            // Pinning needs a SOM level, a sensor and box view, so clicks in borehole view are
            // ignored.
            if (SelectedBoxClassificationGroup == null || SelectedSensor == null || !_isInBoxView)
            {
                return;
            }

            // The retriever answers from the box and class group that ConfigureBoxRetriever last
            // configured. A null answer pins nothing.
            var newDataLibrary = _boxLibraryRetriever.LibraryForPoint(selectedPoint.X, selectedPoint.Y);
            if (newDataLibrary != null)
            {
                var spectralSeries = CreateSpectralSeries(newDataLibrary);

                // Each pinned series takes a colour slot from the allocator, and
                // RemoveBoxSelectedSeries gives it back.
                _colorAllocator.AllocateColor(spectralSeries);

                // The stored position lets ConfigureBoxRetriever re-read the point after a SOM
                // level change, and lets the removal event identify the point to the box view.
                spectralSeries.Position = new System.Windows.Point(selectedPoint.X, selectedPoint.Y);

                spectralSeries.RemoveCommand = new MvxCommand(() =>
                {
                    RemoveBoxSelectedSeries(spectralSeries);
                    RaiseAllSpectralSeriesChanged();
                });
                _selectedBoxSpectralData.Add(spectralSeries);

                var pinnedEvent = new SpectralPointPinnedEvent(this, _boxId, selectedPoint.X, selectedPoint.Y, spectralSeries);
                _messenger.Publish(pinnedEvent);

                // If no wavelength limits exist yet, this series sets them. In every case the Y
                // limits are recomputed with the new series included.
                EnsureDataIsVisible(spectralSeries.HyperspectralData);

                RaisePropertyChanged(() => HasResults);
                RaiseAllSpectralSeriesChanged();
            }
        }

        /// <summary>
        /// Undoes a pin: the series is removed, its colour is released, the box view is told by
        /// position, and the Y limits are recomputed. Callers raise AllSpectralSeries themselves.
        /// </summary>
        private void RemoveBoxSelectedSeries(HyperspectralSeries seriesToRemove)
        {
            _selectedBoxSpectralData.Remove(seriesToRemove);
            _colorAllocator.ReleaseColor(seriesToRemove);
            var removedEvent = new SpectralPointRemovedEvent(this, _boxId, seriesToRemove.Position.X, seriesToRemove.Position.Y);
            _messenger.Publish(removedEvent);
            UpdateMaxAndMinYValues();
        }

        private void ShowHoverSeriesAtPoint(double percentageX, double percentageY)
        {
            if (SelectedBoxClassificationGroup == null || SelectedSensor == null || !_isInBoxView)
            {
                return;
            }

            var newDataLibrary = _boxLibraryRetriever.LibraryForPoint(percentageX, percentageY);
            if (newDataLibrary != null)
            {
                // The same library under the cursor is not rebuilt, so the hover series is only
                // rebuilt when the cursor moves to a different one.
                if (HoverSeries != null && newDataLibrary.NiceName == HoverSeries.NiceName)
                {
                    return;
                }

                // The hover series takes no slot from the colour allocator. Its colour is set by
                // the HoverSeries setter.
                HoverSeries = CreateSpectralSeries(newDataLibrary);
                
                HoverSeries.RemoveCommand = new MvxCommand(() =>
                {
                    HoverSeries = null;
                    RaiseAllSpectralSeriesChanged();
                });
            }
            else
            {
                // When the cursor is over a point with no library, the hover line is cleared.
                HoverSeries = null;
            }
        }

        #endregion

        /// <summary>
        /// Only creates the lock polling timer. StartTimers starts it later, once
        /// Initialize(AppState) knows whether this is borehole view.
        /// </summary>
        public override Task Initialize()
        {
            CreatePollingBoreholeClassificationLockTimer();
            return base.Initialize();
        }
        
        /// <summary>
        /// The lock polling timer is stopped here. Telemetry closes the scene that matches the view
        /// opened.
        /// </summary>
        public override void OnClose()
        {
            base.OnClose();
            // The timer is stopped and its handler detached before the telemetry scene is closed.
            DestroyPollBoreholeClassificationLockTimer();

            if (_isInBoxView)
            {
                // These scene names must match the ones started in Initialize(AppState). The names
                // attached are the ones read there.
                Dispatch(TelemetryActionCreator.StopScene("Box Spectral Classification", new Dictionary<string, IComparable>
                {
                    {"Project", ProjectName},
                    {"Borehole", BoreholeName},
                    {"Box", BoxName}
                }));
            }
            else
            {
                Dispatch(TelemetryActionCreator.StopScene("Borehole Spectral Classification", new Dictionary<string, IComparable>
                {
                    {"Project", ProjectName},
                    {"Borehole", BoreholeName}
                }));
            }
        }

        /// <summary>
        /// Message subscriptions are dropped while paused and restored in OnResume, so hidden
        /// panels ignore cursor and range events.
        /// </summary>
        public override void OnPause()
        {
            // Each token is nulled after it is disposed, and OnResume checks for null before
            // subscribing again. Pausing twice or resuming twice therefore never leaves a
            // duplicate subscription.
            base.OnPause();
            if (_spectralRangeSelected != null)
            {
                _messenger.Unsubscribe<RangeSpecifiedEvent>(_spectralRangeSelected);
                _spectralRangeSelected.Dispose();
                _spectralRangeSelected = null;
            }
            if (_librarySelectedToken != null)
            {
                _messenger.Unsubscribe<LibraryMineralSelectedMessage>(_librarySelectedToken);
                _librarySelectedToken.Dispose();
                _librarySelectedToken = null;
            }
            if (_mouseCursorToken != null)
            {
                _messenger.Unsubscribe<HoverOverBoxAtPoint>(_mouseCursorToken);
                _mouseCursorToken.Dispose();
                _mouseCursorToken = null;
            }
            if (_mouseClickToken != null)
            {
                _messenger.Unsubscribe<PointSelectedOnBox>(_mouseClickToken);
                _mouseClickToken.Dispose();
                _mouseClickToken = null;
            }
        }

        public override void OnResume()
        {
            if (_spectralRangeSelected == null)
            {
                _spectralRangeSelected = _messenger.Subscribe<RangeSpecifiedEvent>(HandleRangeSpecified);
            }
            if (_librarySelectedToken == null)
            {
                _librarySelectedToken = _messenger.Subscribe<LibraryMineralSelectedMessage>(HandleLibraryMineralAdded);
            }
            if (_mouseCursorToken == null)
            {
                _mouseCursorToken = _messenger.Subscribe<HoverOverBoxAtPoint>(OnCursorMoved);
            }
            if (_mouseClickToken == null)
            {
                _mouseClickToken = _messenger.Subscribe<PointSelectedOnBox>(OnPointSelected);
            }
            base.OnResume();
        }

        private HyperspectralSeries _hoverSeries;
        public HyperspectralSeries HoverSeries
        {
            get { return _hoverSeries; }
            // Hover series are always drawn grey and, like every series, may set the wavelength
            // range if none exists.
            set
            {
                // Equals is used for the comparison, so assigning the same series object again
                // does nothing, including no recolouring.
                if (Equals(_hoverSeries, value))
                    return;

                _hoverSeries = value;

                RaisePropertyChanged(() => HoverSeries);

                _hoverSeries?.SetColor(124, 124, 124);

                // Besides setting limits, EnsureDataIsVisible recomputes the Y limits. Those
                // limits include the new hover series, because AllSpectralSeries yields it last.
                EnsureDataIsVisible(_hoverSeries?.HyperspectralData);
                
                RaisePropertyChanged(() => HoverSeries);
                RaisePropertyChanged(() => HasResults);
                RaiseAllSpectralSeriesChanged();
                RaisePropertyChanged(()=>ShowSelectText);
            }
        }

        /// <summary>
        /// UpdateSelectedMineralLegends sets this badge from the number of selected mappings.
        /// Example: three mappings give "(3)", and zero gives null.
        /// </summary>
        private string _editItemCount;
        public string EditItemCount
        {
            get { return _editItemCount; }
            set
            {
                if (string.Equals(_editItemCount, value) )
                    return;
                _editItemCount = value;
                RaisePropertyChanged(() => EditItemCount);
            }
        }

        /// <summary>
        /// UpdateUnsavedMineralClassMappings sets this badge in the same "(n)" form, or null when
        /// nothing is unsaved.
        /// </summary>
        private string _unsavedItemCount;
        public string UnsavedItemCount
        {
            get { return _unsavedItemCount; }
            set
            {
                if (string.Equals(_unsavedItemCount, value) )
                    return;
                _unsavedItemCount = value;
                RaisePropertyChanged(() => UnsavedItemCount);
            }
        }

        
        private string _fetchMessage;
        private bool _isTooltipEnabled = true;

        /// <summary>
        /// True whenever UpdateUploadMessage built any text. An empty string means nothing is
        /// saving.
        /// </summary>
        public bool IsUploading => !string.IsNullOrEmpty(_fetchMessage);

        public string FetchMessage
        {
            get { return _fetchMessage; }
            private set
            {
                if (string.Equals(_fetchMessage, value) )
                    return;
                _fetchMessage = value;

                RaisePropertyChanged(() => IsUploading);
                RaisePropertyChanged(() => FetchMessage);
            }
        }

        /// <summary>
        /// UpdateErrorMessage rebuilds this on every update. An empty string means HasError is
        /// false.
        /// </summary>
        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set
            {
                if (string.Equals(_errorMessage, value))
                    return;
                _errorMessage = value;

                RaisePropertyChanged(() => HasError);
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        public bool HasError => !string.IsNullOrEmpty(_errorMessage);
        
        /// <summary>
        /// Reflects whether the current user holds the borehole classification lock, as last
        /// reported by the store and refreshed by the polling timer.
        /// </summary>
        private bool _isLockMine;
        public bool IsLockMine
        {
            get { return _isLockMine; }
            private set
            {
                if (_isLockMine == value)
                {
                    return;
                }
                _isLockMine = value;
                RaisePropertyChanged(() => IsLockMine);
            }
        }

        #region Data stuff

        /// <summary>
        /// Together with HoverSeries, these lists make up AllSpectralSeries.
        /// _selectedMineralGroupSpectralData is cleared and rebuilt from state. Pinned points
        /// change through clicks and box changes. Library minerals are cleared on every ResetData.
        /// </summary>
        private List<HyperspectralSeries> _selectedBoxSpectralData;
        private List<HyperspectralSeries> _selectedMineralGroupSpectralData;
        private readonly List<HyperspectralSeries> _addedLibraryData;

        /// <summary>
        /// The allocator colours pinned points and library minerals. Class and legend series take
        /// their colours from the state instead.
        /// </summary>
        private readonly SpectralColorAllocator _colorAllocator;

        private readonly ZoomFullExtentViewModel _zoomFullExtentAction;
        private readonly CheckActionViewModel _normalizeAction;
        private readonly ActionViewModel _addFromLibraryAction;
        private readonly ActionViewModel _exportHdrAndSlb;

        private bool _applyHull;
        private bool _darkBackground;
        private bool _showReferenceGrid;
        /// <summary>
        /// _minValue and _maxValue are the Y axis limits. _minWaveLength and _maxWaveLength are the
        /// zoom-out limits. _visibleStartX and _visibleEndX are the current window inside those
        /// limits.
        /// </summary>
        private double _minValue;
        private double _maxValue;
        private double _minWaveLength;
        private double _maxWaveLength;
        private double _visibleStartX;
        private double _visibleEndX;
        private double _xStep;
        /// <summary>
        /// True until EnsureDataIsVisible takes the limits from a series. ResetData sets it again.
        /// </summary>
        private bool _mustSetRangeData;
        private bool _normalize;
        private ClassificationGroupDisplayModel _selectedClassificationGroup;
        private SomLevelDisplayModel _selectedBoxClassificationGroup;
        private SensorDisplayModel _selectedSensor;
        private List<SomLevelDisplayModel> _boxClassificationGroups;
        /// <summary>
        /// Set by a user-specified range so that CreateSpectralSeries clips every later series to
        /// it. ResetData clears it.
        /// </summary>
        private bool _hasSpecifiedRange;
        /// <summary>
        /// The keys are sensor and classification group pairs. The SelectedSensor setter and
        /// ChangeSelectedMineralFilter both read them, so UpdateEditableMineralClassMappings has to
        /// have run before either is used.
        /// </summary>
        private SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>> _editableMineralClassMappings;
        /// <summary>
        /// UpdateBoxStateChanged fills this from the box state, with null entries dropped. It holds
        /// the class groups available for the current box.
        /// </summary>
        private IList<MultiSomClassGroupState> _multiSomClassGroups;
        private readonly ISpectralFileRetriever _spectralFileRetriever;
        private readonly MvvmCross.Plugins.Messenger.IMvxMessenger _messenger;
        private readonly ISpectralImageExporter _exporter;
        private readonly IStore<AppState> _store;
        private readonly IClassMeanLibraryRetriever _boxLibraryRetriever;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IConnectivityWatcher _connectivity;
        private DispatcherTimer _pollBoreholeClassificationLockTimer;
        private MvxSubscriptionToken _spectralRangeSelected;
        private MvxSubscriptionToken _librarySelectedToken;
        private MvxSubscriptionToken _mouseCursorToken;
        private MvxSubscriptionToken _mouseClickToken;
        /// <summary>
        /// The gate for ConfigureBoxRetriever. A SOM level change or a box change sets it. It stays
        /// set until LoadBoxLibraryInfo clears it.
        /// </summary>
        private bool _reconfigureBox;
        /// <summary>
        /// Makes the next Update run UpdateBoxStateChanged even when the box's ChangedDate has not
        /// moved. LoadBoxLibraryInfo and a box change set it.
        /// </summary>
        private bool _mustRedraw;
        /// <summary>
        /// Aliases supply display names for groups and SOM levels. They come from project state in
        /// Update, before the display lists are built.
        /// </summary>
        private IEnumerable<FileTypeAlias> _fileTypeAliases;
        private readonly SafeDictionary<MultiSomClassGroupState, DownloadSpectralDataForClassGroup> _jobs;

        /// <summary>
        /// Finds the filter key for the group and sensor pair and dispatches it. The new selection
        /// comes back through UpdateFilterSelection. The match uses == on both parts.
        /// </summary>
        private void ChangeSelectedMineralFilter(IXTADOR.Shared.Services.Classification.DataTransferObjects.ClassificationGroup classificationGroup, Sensor sensor)
        {
            // FirstOrDefault can return null here when the group and sensor pair is not among the
            // mappings.
            var selectedMineralFilter = _editableMineralClassMappings.Keys.FirstOrDefault(x => x.ClassificationGroup == classificationGroup && x.Sensor == sensor);

            Dispatch(ActionCreator.ChangeSelectedMineralFilterAction(_projectId, _boreholeId, selectedMineralFilter));

            // Groups that cannot be classified have no edit tabs, so the panel falls back to
            // Preview.
            if (!selectedMineralFilter.ClassificationGroup.CanClassify())
            {
                Dispatch(ActionCreator.TabControlSelected(_projectId, _boreholeId, SpectralTabItem.PreviewTabItem));
            }
        }

        public ClassificationGroupDisplayModel SelectedClassificationGroup
        {
            get { return _selectedClassificationGroup; }
            // Setting this does not store the value. It dispatches a filter change, and the field
            // is set when the store sends back the new state in UpdateFilterSelection.
            // _selectedSensor must already be set.
            set
            {
                if (Equals(_selectedClassificationGroup, value))
                    return;
                if (value != null && !ReferenceEquals(_selectedClassificationGroup, value))
                    ChangeSelectedMineralFilter(value.ClassificationGroup, _selectedSensor.Sensor);

                // CanDeleteProducts and both control flags depend on the group, so they are raised
                // here even though the stored field only changes when the store answers.
                RaisePropertyChanged(() => CanDeleteProducts);
                RaisePropertyChanged(() => ShowSpectralEditingControl);
                RaisePropertyChanged(() => ShowSpectralViewerControl);
                RaisePropertyChanged(() => SelectedClassificationGroup);
            }
        }

        public SomLevelDisplayModel SelectedBoxClassificationGroup
        {
            get { return _selectedBoxClassificationGroup; }
            set
            {
                if (Equals(_selectedBoxClassificationGroup, value))
                    return;
                // Null is ignored, so once a SOM level is chosen it can only be replaced, not
                // cleared, through this setter.
                if (value == null || ReferenceEquals(_selectedBoxClassificationGroup, value))
                    return;

                // Unlike sensor and group, the SOM level is local state. It is stored at once and
                // not sent to the store.
                _selectedBoxClassificationGroup = value;

                RaisePropertyChanged(() => SelectedBoxMultiSom);
                RaisePropertyChanged(() => SelectedBoxClassificationGroup);
                RaisePropertyChanged(()=>SelectedBoxClassificationGroup);

                // _reconfigureBox is set before the call because ConfigureBoxRetriever returns
                // early when the flag is false.
                _reconfigureBox = true;
                ConfigureBoxRetriever();
                RaisePropertyChanged(() => ShowSelectText);
            }
        }

        public SensorDisplayModel SelectedSensor
        {
            get { return _selectedSensor; }
            // Changing the sensor keeps the current classification group if the new sensor has it;
            // otherwise it picks the highest-ranked group. A sensor with no groups would leave
            // classificationGroup null.
            set
            {
                if (Equals(_selectedSensor, value))
                    return;
                if (value != null && !ReferenceEquals(_selectedSensor, value))
                {
                    var selectedSensor = value;

                    var classificationGroups = _editableMineralClassMappings.Keys
                        .Where(x => x.Sensor == selectedSensor.Sensor)
                        .Select(x => x.ClassificationGroup)
                        .Select(x => x.ToDisplayModel(_fileTypeAliases))
                        .OrderByDescending(x => x.Rank)
                        .ToList();

                    var classificationGroup =
                        classificationGroups.FirstOrDefault(x => x.ClassificationGroup == _selectedClassificationGroup?.ClassificationGroup)
                        ?? classificationGroups.FirstOrDefault();

                    ChangeSelectedMineralFilter(classificationGroup.ClassificationGroup, selectedSensor.Sensor);
                }
                
                // _selectedSensor is not written here. UpdateFilterSelection stores it when the
                // store sends back the new filter.
                RaisePropertyChanged(() => SelectedBoxMultiSom);
                RaisePropertyChanged(() => SelectedSensor);
            }
        }

        /// <summary>
        /// The counterpart of the class series remove command: the series is removed, its colour
        /// released and the Y limits recomputed. The caller raises AllSpectralSeries.
        /// </summary>
        private void RemoveSelectedSeries(HyperspectralSeries seriesToRemove)
        {
            _selectedMineralGroupSpectralData.Remove(seriesToRemove);
            _colorAllocator.ReleaseColor(seriesToRemove);
            UpdateMaxAndMinYValues();
        }

        /// <summary>
        /// Sets the sentinel extremes that mean "no range yet". VisibleStartX treats
        /// double.MinValue as having no data, and keeps Add Library disabled.
        /// </summary>
        private void ResetData()
        {
            _addFromLibraryAction.IsEnabled = false;
            _mustSetRangeData = true;
            _minValue = int.MinValue;
            _maxValue = int.MaxValue;
            _minWaveLength = double.MinValue;
            _maxWaveLength = double.MaxValue;
            _visibleStartX = double.MinValue;
            _visibleEndX = double.MaxValue;
            // The tick step stays at 1 until UpdateXAxisStepSize runs for real data.
            _xStep = 1.0;
            _hasSpecifiedRange = false;
            // Library minerals are dropped on every reset, so a filter change, a SOM level
            // reconfigure or a reload removes them from the plot.
            _addedLibraryData.Clear();
        }
        
        /// <summary>
        /// Copies the current Normalize, ApplyHull, user range and label colour onto a new series,
        /// so a series added later matches those already plotted. SelectedSensor must be set.
        /// </summary>
        private HyperspectralSeries CreateSpectralSeries(ClassMeanLibrary pointData)
        {
            var result = new HyperspectralSeries(pointData.HyperspectralData, pointData.NiceName, SelectedSensor.Sensor);

            if (Normalize)
            {
                result.Normalize = true;
            }

            if (ApplyHull)
            {
                result.ApplyHull = true;
            }
            if (_hasSpecifiedRange)
            {
                result.LimitRange(_minWaveLength, _maxWaveLength);
            }

            // Only the dark case sets a label colour here. On a light background the series keeps
            // the label colour HyperspectralSeries starts with.
            if (_darkBackground)
            {
                result.LabelColor = "#FFFFFF";
            }

            return result;
        }
        #endregion

        #region Graph Stuff

        public IHaveColour BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                // The comparison is by reference, which matches the two shared static colour
                // instances.
                if (!ReferenceEquals(_backgroundColor, value))
                {
                    _backgroundColor = value;
                    RaisePropertyChanged(() => BackgroundColor);

                    RaisePropertyChanged(() => BackgroundColor);
                }
            }
        }

        public string AxisColor
        {
            get { return _axisColor; }
            set
            {
                if (string.Equals(_axisColor, value) )
                    return;
                _axisColor = value;
                RaisePropertyChanged(() => AxisColor);

                RaisePropertyChanged(() => AxisColor);
            }
        }

        public bool DarkBackground
        {
            get { return _darkBackground; }
            set
            {
                if (_darkBackground == value)
                {
                    return;
                }
                _darkBackground = value;
                RaisePropertyChanged(() => DarkBackground);
                // Going through the setters raises BackgroundColor and AxisColor. Example: turning
                // it on picks the black background and the dark axis colour.
                BackgroundColor = _darkBackground ? DarkBackgroundColor : LightBackgroundColor;
                AxisColor = _darkBackground ? DarkAxisColor : LightAxisColor;

                foreach (var selectedSpectralDataStore in _selectedBoxSpectralData)
                {
                    // Labels become white on dark and black on light, for pinned, class and
                    // library series alike.
                    selectedSpectralDataStore.LabelColor = _darkBackground ? "#FFFFFF" : "#000000";
                }
                foreach (var selectedSpectralDataStore in _selectedMineralGroupSpectralData)
                {
                    selectedSpectralDataStore.LabelColor = _darkBackground ? "#FFFFFF" : "#000000";
                }

                foreach (var spectralDataStore in _addedLibraryData)
                {
                    spectralDataStore.LabelColor = _darkBackground ? "#FFFFFF" : "#000000";
                }

                RaisePropertyChanged(() => DarkBackground);
            }
        }

        public bool ApplyHull
        {
            get { return _applyHull; }
            set
            {
                if (_applyHull == value)
                {
                    return;
                }
                _applyHull = value;
                RaisePropertyChanged(() => ApplyHull);
                // The option is pushed to every plotted series first, then the Y limits are
                // recomputed from the series data and the graph is told to redraw.
                foreach (var series in AllSpectralSeries)
                {
                    series.ApplyHull = value;
                }

                UpdateMaxAndMinYValues();
                RaisePropertyChanged(() => ApplyHull);
                RaiseAllSpectralSeriesChanged();
            }
        }

        public bool ShowReferenceGrid
        {
            get { return _showReferenceGrid; }
            set
            {
                if (_showReferenceGrid == value)
                {
                    return;
                }
                _showReferenceGrid = value;
                RaisePropertyChanged(() => ShowReferenceGrid);
                RaisePropertyChanged(() => ShowReferenceGrid);
            }
        }

        public bool Normalize
        {
            get { return _normalize; }
            set
            {
                if (_normalize == value)
                {
                    return;
                }
                _normalize = value;
                RaisePropertyChanged(() => Normalize);
                // Same order as ApplyHull: series first, then the Y limits, then the redraw
                // notice. CreateSpectralSeries gives the same setting to series added later.
                foreach (var series in AllSpectralSeries)
                {
                    series.Normalize = value;
                }

                UpdateMaxAndMinYValues();
                RaisePropertyChanged(() => Normalize);
                RaiseAllSpectralSeriesChanged();
            }
        }

        public bool HasResults => AllSpectralSeries.Any();

        public double MinValue
        {
            get { return _minValue; }
            set
            {
                if (_minValue == value)
                {
                    return;
                }
                _minValue = value;
                // The VisibleMinReflectance alias is raised with MinValue so bindings on either
                // name update.
                RaisePropertyChanged(() => VisibleMinReflectance);
                RaisePropertyChanged(() => MinValue);
                RaisePropertyChanged(() => MinValue);
            }
        }

        public double MaxValue
        {
            get { return _maxValue; }
            set
            {
                if (_maxValue == value)
                {
                    return;
                }
                _maxValue = value;
                // The VisibleMaxReflectance alias is raised with MaxValue so bindings on either
                // name update.
                RaisePropertyChanged(() => VisibleMaxReflectance);
                RaisePropertyChanged(() => MaxValue);
                RaisePropertyChanged(() => MaxValue);
            }
        }
        
        public double VisibleStartX
        {
            get { return _visibleStartX; }
            set
            {
                if (_visibleStartX == value) return;

                // The start is clamped to the lower wavelength limit. The end is not checked
                // against the start.
                _visibleStartX = value >= _minWaveLength ? value : _minWaveLength;

                RaisePropertyChanged(() => VisibleRange);
                RaisePropertyChanged(() => IsZoomed);
                RaisePropertyChanged(() => VisibleStartWavelenght);
                RaisePropertyChanged(() => VisibleStartX);
                // The tick step and the Y limits both depend on the window, so both are recomputed
                // after every change of the start.
                UpdateXAxisStepSize();
                UpdateMaxAndMinYValues();
                RaisePropertyChanged(() => VisibleStartX);
                RaisePropertyChanged(() => VisibleRange);
                UpdateIsZoomed();
                // Add Library is enabled only once a real start wavelength is set, meaning some
                // data has been plotted.
                _addFromLibraryAction.IsEnabled = value > double.MinValue;
            }
        }

        public double VisibleEndX
        {
            get { return _visibleEndX; }
            set
            {
                if (_visibleEndX == value) return;

                // Clamped to the upper limit. Example: with limits 450..2500, setting 3000 stores
                // 2500. The tick step and the Y limits are then recomputed, as for the start.
                _visibleEndX = value <= _maxWaveLength ? value : _maxWaveLength;

                RaisePropertyChanged(() => VisibleRange);
                RaisePropertyChanged(() => IsZoomed);
                RaisePropertyChanged(() => VisibleEndWavelenght);
                RaisePropertyChanged(() => VisibleEndX);
                UpdateXAxisStepSize();
                UpdateMaxAndMinYValues();
                RaisePropertyChanged(() => VisibleEndX);
                UpdateIsZoomed();
                RaisePropertyChanged(() => VisibleRange);
            }
        }
        /// <summary>
        /// Keeps the zoom-to-full action's enabled state equal to IsZoomed.
        /// </summary>
        private void UpdateIsZoomed()
        {
            RaisePropertyChanged(() => IsZoomed);
            _zoomFullExtentAction.IsEnabled = IsZoomed;
        }
        /// <summary>
        /// Zoomed means some data is shown and the visible window is narrower than the limits; the
        /// zoom-to-full action follows this.
        /// </summary>
        public bool IsZoomed => HasResults && (VisibleStartX > _minWaveLength || VisibleEndX < _maxWaveLength);
        public LoaderViewModel Loader { get; }
        public LoaderViewModel BoxLoader { get; }

        private bool _hasSpectralEditorRole;
        /// <summary>
        /// Initialize(AppState) sets this from the project's permission to edit spectral
        /// classification.
        /// </summary>
        public bool HasSpectralEditorRole
        {
            get { return _hasSpectralEditorRole; }
            private set
            {
                if (_hasSpectralEditorRole == value) return;
                _hasSpectralEditorRole = value;
                RaisePropertyChanged(() => ShowSpectralEditingControl);
                RaisePropertyChanged(() => ShowSpectralViewerControl);
                RaisePropertyChanged(() => HasSpectralEditorRole);
            }
        }

        /// <summary>
        /// While loading is off, exactly one of these two is true: the editing control for editors
        /// on a classifiable group, the viewer otherwise. While loading, both are false.
        /// </summary>
        public bool ShowSpectralEditingControl => !Loader.IsLoading && HasSpectralEditorRole && (SelectedClassificationGroup?.ClassificationGroup.CanClassify() ?? false);
        public bool ShowSpectralViewerControl => !Loader.IsLoading && (!HasSpectralEditorRole || !(SelectedClassificationGroup?.ClassificationGroup.CanClassify() ?? false));

        private void RaiseShowSpectralControl()
        {
            RaisePropertyChanged(() => ShowSpectralEditingControl);
            RaisePropertyChanged(() => ShowSpectralViewerControl);
        }

        public bool IsTooltipEnabled
        {
            get { return _isTooltipEnabled; }
            private set
            {
                if (_isTooltipEnabled == value) return;
                _isTooltipEnabled = value;
                RaisePropertyChanged(() => IsTooltipEnabled);
                RaisePropertyChanged(() => IsTooltipEnabled);
            }
        }

        /// <summary>
        /// The tooltip is turned off while the series collection notifies, and turned back on after
        /// it.
        /// </summary>
        private void RaiseAllSpectralSeriesChanged()
        {
            IsTooltipEnabled = false;
            RaisePropertyChanged(() => AllSpectralSeries);
            IsTooltipEnabled = true;
        }

        /// <summary>
        /// The wavelength limits are taken only from the first series with data after a reset
        /// (_mustSetRangeData); later series only widen the Y limits. Example: wavelengths
        /// 450..2500 set both the limits and the visible range to 450..2500.
        /// </summary>
        private void EnsureDataIsVisible(HyperspectralData data)
        {
            // The limits are taken only when the data actually has wavelengths. A series with none
            // leaves _mustSetRangeData set, so the next series can supply them.
            if (data != null && _mustSetRangeData)
            {
                if (data.Wavelengths.Any())
                {
                    _minWaveLength = data.Wavelengths.Min();
                    _maxWaveLength = data.Wavelengths.Max();

                    // The limits are written before VisibleStartX and VisibleEndX, so the clamping
                    // in those setters accepts the new bounds unchanged.
                    VisibleStartX = _minWaveLength;
                    VisibleEndX = _maxWaveLength;

                    UpdateXAxisStepSize();

                    _mustSetRangeData = false;
                    RaisePropertyChanged(() => WavelengthRangeLimit);
                }
            }
            UpdateMaxAndMinYValues();
        }

        /// <summary>
        /// Picks an X tick step of about a fifth of the visible span, rounded down to one
        /// significant digit. Example: span 2050 gives 410, log10 is 2, so the step is 400. Spans
        /// under 5 give a step of 1.
        /// </summary>
        private void UpdateXAxisStepSize()
        {
            // The step is written through XStep so the axis binding updates.
            var tempStep = (VisibleEndX - VisibleStartX) / 5;
            var lg = (int)Math.Log10(tempStep);
            if (lg > 0)
            {
                var deg = (int)Math.Pow(10, lg);
                XStep = (int)(tempStep / deg) * deg;
            }
            else
            {
                // Example: a span of 30 gives 6, log10 truncates to 0, so the step is 6. A span of
                // 8 gives 1.6, which truncates to a step of 1.
                XStep = tempStep > 1 ? (int)tempStep : 1;
            }
        }

        /// <summary>
        /// The Y limits cover only the reflectance inside the visible wavelength window, across all
        /// series, with 5% padding each side. Example: values 0.2..0.6 give limits 0.18..0.62. With
        /// no series the old limits stay.
        /// </summary>
        private void UpdateMaxAndMinYValues()
        {
            // ToList takes a snapshot, so the lazily built series sequence is enumerated only once
            // here.
            var theSeries = AllSpectralSeries.ToList();
            if (theSeries.Count > 0)
            {
                double minY = double.MaxValue;
                double maxY = double.MinValue;

                foreach (var serie in theSeries)
                {
                    // IndexBeforeWaveLength and IndexAfterWaveLength turn the visible window into
                    // a slice of the reflectance values. A series is skipped when its start index
                    // is past the end or the count is not positive.
                    var startIndex = serie.HyperspectralData.IndexBeforeWaveLength(VisibleStartX);
                    if (serie.HyperspectralData.Reflectance.Count() > startIndex)
                    {
                        var count = serie.HyperspectralData.IndexAfterWaveLength(VisibleEndX) - startIndex;
                        if (count > 0)
                        {
                            var vals = serie.HyperspectralData.Reflectance.Skip(startIndex).Take(count).ToList();
                            if (vals.Any())
                            {
                                double min = vals.Min();
                                double max = vals.Max();

                                minY = Math.Min(minY, min);
                                maxY = Math.Max(maxY, max);
                            }
                        }
                    }
                }
                // If no series had values in range, minY and maxY keep their start values and the
                // limits stay at those extreme numbers.
                var extra = maxY >= minY ? (maxY - minY) * 0.05 : 0;
                MinValue = minY - extra;
                MaxValue = maxY + extra;
            }
        }
        
        /// <summary>
        /// The view gets a different key for box view and borehole view.
        /// </summary>
        public string AllSpectralSeriesKey => _isInBoxView ? "Box" : "Borehole";

        /// <summary>
        /// Order matters for the plot: pinned box points first, then class or mineral-group series,
        /// then library minerals, and the hover series last.
        /// </summary>
        public IEnumerable<HyperspectralSeries> AllSpectralSeries
        {
            // The sequence is rebuilt on every enumeration from the current lists, so
            // RaiseAllSpectralSeriesChanged is what makes the graph read it again.
            get
            {
                foreach (var selectedBoxSpectralData in _selectedBoxSpectralData)
                {
                    yield return selectedBoxSpectralData;
                }

                foreach (var selectedSpectralData in _selectedMineralGroupSpectralData)
                {
                    yield return selectedSpectralData;
                }

                foreach (var data in _addedLibraryData)
                {
                    yield return data;
                }
                
                if (HoverSeries != null)
                {
                    yield return _hoverSeries;
                }
            }
        }

        /// <summary>
        /// UpdateXAxisStepSize writes this. It is read by the graph and copied into the library
        /// preview.
        /// </summary>
        public double XStep
        {
            get { return _xStep; }
            set
            {
                if (_xStep == value)
                {
                    return;
                }
                _xStep = value;
                RaisePropertyChanged(() => XStep);
                RaisePropertyChanged(() => XStep);
            }
        }

        /// <summary>
        /// These aliases mirror the window and the Y limits. The matching setters raise their
        /// change notices.
        /// </summary>
        public double VisibleStartWavelenght => VisibleStartX;

        public double VisibleEndWavelenght => VisibleEndX;

        public double VisibleMinReflectance => MinValue;

        public double VisibleMaxReflectance => MaxValue;

        /// <summary>
        /// Writes through the setters, so the tick step, the Y limits and the zoom action all
        /// update. Afterwards IsZoomed is false, because the window equals the limits.
        /// </summary>
        public void ZoomToFullExtent()
        {
            VisibleStartX = _minWaveLength;
            VisibleEndX = _maxWaveLength;
        }

        #endregion

        /// <summary>
        /// Lock polling runs only in borehole view, every five minutes, because box view does not
        /// edit.
        /// </summary>
        private void StartTimers()
        {
            if (_isInBoxView)
            {
                return;
            }

            // The timer is created in Initialize(), so that has to run before Initialize(AppState)
            // reaches this in borehole view.
            _pollBoreholeClassificationLockTimer.Start();
        }

        private void CreatePollingBoreholeClassificationLockTimer()
        {
            // Calling it again is a no-op, so only one timer and one Tick handler ever exist.
            if (_pollBoreholeClassificationLockTimer != null)
            {
                return;
            }
            _pollBoreholeClassificationLockTimer = new DispatcherTimer();
            _pollBoreholeClassificationLockTimer.Interval = TimeSpan.FromMinutes(5);
            _pollBoreholeClassificationLockTimer.Tick += PollBoreholeClassificationLock_Tick;
        }

        private void DestroyPollBoreholeClassificationLockTimer()
        {
            if (_pollBoreholeClassificationLockTimer == null)
            {
                return;
            }
            // The timer is stopped, its handler detached and the field nulled, so a later
            // CreatePollingBoreholeClassificationLockTimer builds a fresh timer.
            _pollBoreholeClassificationLockTimer.Stop();
            _pollBoreholeClassificationLockTimer.Tick -= PollBoreholeClassificationLock_Tick;
            _pollBoreholeClassificationLockTimer = null;
        }

        private void PollBoreholeClassificationLock_Tick(object sender, EventArgs e)
        {
            // The lock result comes back through the store. UpdateLock reads it when
            // BoreholeLock's stamp changes.
            Dispatch(ActionCreator.FetchClassificationLockInBackground(_projectId, _boreholeId));
        }

        /// <summary>
        /// UpdateEditableMineralClassMappings raises this after rebuilding ClassificationGroups,
        /// and so does UpdateBoxStateChanged.
        /// </summary>
        public bool HasClassGroups => ClassificationGroups.Count > 0;
        public ObservableCollection<ClassificationGroupDisplayModel> ClassificationGroups { get; }

        public bool HasBoxClassificationGroups => _boxClassificationGroups != null && _boxClassificationGroups.Count > 0;

        public List<SomLevelDisplayModel> BoxClassificationGroups
        {
            get { return _boxClassificationGroups; }
            // UpdateBoxClassificationGroups sets this with a newly built list. A box change sets
            // it to null, which makes HasBoxClassificationGroups false.
            set
            {
                if (Equals(_boxClassificationGroups, value))
                    return;
                _boxClassificationGroups = value;

                RaisePropertyChanged(() => HasBoxClassificationGroups);
                RaisePropertyChanged(() => BoxClassificationGroups);
                RaisePropertyChanged(()=>BoxClassificationGroups);
            }
        }

        public ObservableCollection<SensorDisplayModel> Sensors { get; }

        #region Event Handlers

        /// <summary>
        /// A user range replaces the wavelength limits themselves, not just the zoom, and clips
        /// every current series. Series added later are clipped in CreateSpectralSeries.
        /// </summary>
        private void HandleRangeSpecified(RangeSpecifiedEvent obj)
        {
            _hasSpecifiedRange = true;
            // The limits are set before the window, so the clamping accepts them. Example: a range
            // of 1000..2000 makes both the limits and the window 1000..2000, so IsZoomed is false
            // afterwards.
            _minWaveLength = obj.MinValue;
            _maxWaveLength = obj.MaxValue;
            VisibleStartX = _minWaveLength;
            VisibleEndX = _maxWaveLength;
            foreach (var data in AllSpectralSeries)
            {
                data.LimitRange(obj.MinValue, obj.MaxValue);
            }

            RaisePropertyChanged(() => WavelengthRangeLimit);
        }

        /// <summary>
        /// Adding a library mineral turns Normalize on through its check action, so library and
        /// scan spectra share one scale.
        /// </summary>
        private void HandleLibraryMineralAdded(LibraryMineralSelectedMessage obj)
        {
            // A library mineral is only added once a sensor and group are chosen, because
            // CreateSpectralSeries needs the sensor.
            if (SelectedSensor == null || SelectedClassificationGroup == null)
            {
                return;
            }
            // The mineral is wrapped as a ClassMeanLibrary, so it takes the same
            // CreateSpectralSeries path as box and class series and picks up the current options.
            var newClassMean = new ClassMeanLibrary(obj.Mineral, obj.Mineral.Title);
            var newData = CreateSpectralSeries(newClassMean);

            // Library series take colours from the allocator, but their remove command does not
            // release the colour.
            _colorAllocator.AllocateColor(newData);

            newData.RemoveCommand = new MvxCommand(() =>
            {
                _addedLibraryData.Remove(newData);
                UpdateMaxAndMinYValues();
                RaiseAllSpectralSeriesChanged();
            });

            _addedLibraryData.Add(newData);

            _normalizeAction.IsChecked = true;

            UpdateMaxAndMinYValues();
            RaiseAllSpectralSeriesChanged();

            RaisePropertyChanged(() => ShowSelectText);
            RaisePropertyChanged(() => HasResults);
        }

        #endregion

        /// <summary>
        /// Retry handler for Loader. It also clears the plotted class data and forces a redraw on
        /// the next update.
        /// </summary>
        public void LoadBoxLibraryInfo()
        {
            if (_boxId == null)
            {
                // With no box id there is nothing to fetch, so the error goes to the loader
                // instead of a request being dispatched.
                Loader.ErrorMessage = "No classifications found";
            }
            else
            {
                Dispatch(Boxes.ActionCreator.FetchAllBoxLibraryInfoForBox(_projectId, _boreholeId, _boxId));
            }
            // The reset, the clearing of class series and the redraw flag apply on both paths.
            // _reconfigureBox is cleared so ConfigureBoxRetriever stays idle until a SOM level or
            // box change sets it again.
            ResetData();
            _selectedMineralGroupSpectralData.Clear();
            _mustRedraw = true;
            _reconfigureBox = false;
        }
        
        public void Initialize(AppState state)
        {
            // Runs only when navigation moves to a different project or borehole, and never while
            // either id is null, so repeated state updates do not restart telemetry, lock fetching
            // or the loader.
            if (_projectId == state.NavigationState.ProjectId && _boreholeId == state.NavigationState.BoreholeId || state.NavigationState.ProjectId == null || state.NavigationState.BoreholeId == null)
            {
                return;
            }

            _projectId = state.NavigationState.ProjectId;
            _boreholeId = state.NavigationState.BoreholeId;
            // GetBoxId also sets _isInBoxView, so it must run before anything below that branches
            // on box view. In borehole view the box is the first one with valid classification
            // groups.
            _boxId = GetBoxId(state);

            // This relies on Start having created PreviewClassification.
            PreviewClassification.BoxId = _boxId;

            if (_isInBoxView)
            {
                Dispatch(TelemetryActionCreator.StartScene("Box Spectral Classification"));
            }
            else
            {
                Dispatch(TelemetryActionCreator.StartScene("Borehole Spectral Classification"));
                // In borehole view the lock is fetched straight away. The polling timer started
                // below then refreshes it.
                Dispatch(ActionCreator.FetchClassificationLock(_projectId, _boreholeId, false));
            }

            Loader.Start();

            StartTimers();

            // The names are read from state at this moment and only read again when the project or
            // borehole changes.
            var project = AppStateSelectors.GetProject(state, _projectId);
            var borehole = AppStateSelectors.GetBoreholeState(state, _boreholeId);
            var boxState = AppStateSelectors.GetBoxState(state, _boxId);

            if (project != null)
            {
                // A project with no permission set counts as having no editor role.
                HasSpectralEditorRole = project.PermissionSet?.CanEditSpectralClassification ?? false;
                ProjectName = project.Name;
            }
            if (borehole != null)
            {
                BoreholeName = borehole.Name;
            }
            if (boxState != null)
            {
                BoxName = boxState.Name;
            }
        }
        
        /// <summary>
        /// In box view this returns the navigated box. In borehole view the selector picks a box.
        /// If the selector gives null, LoadBoxLibraryInfo later reports that no classifications
        /// were found.
        /// </summary>
        private string GetBoxId(AppState appState)
        {
            if (appState.NavigationState.BoxId != null)
            {
                _isInBoxView = true;
                return appState.NavigationState.BoxId;
            }
            _isInBoxView = false;
            return SpectralClassificationStateSelectors.GetFirstBoxIdWithValidClassificationGroups(appState, _boreholeId);
        }

        private void UpdateLoadingIndicator(SpectralClassificationState state, ProjectState projectState)
        {
            var fetchingMessage = new StringBuilder();
            if (state.ClassificationMappings.IsFetching())
            {
                fetchingMessage.Append("Classification mappings");
                fetchingMessage.Append(Environment.NewLine);
            }

            if (state.SelectedSpectralClassificationFilter.IsFetching())
            {
                fetchingMessage.Append("Selected mineral filter");
                fetchingMessage.Append(Environment.NewLine);
            }

            if (state.EditableMineralClassMappings.IsFetching())
            {
                fetchingMessage.Append("Mineral class mappings");
                fetchingMessage.Append(Environment.NewLine);
            }

            // Project mineral groups are listed as loading only on the first fetch. A refresh
            // while data exists does not show the loader.
            if (projectState.SpectralClassification.ProjectMineralGroups.Object == null && projectState.SpectralClassification.ProjectMineralGroups.IsFetching())
            {
                fetchingMessage.Append("Project mineral groups");
                fetchingMessage.Append(Environment.NewLine);
            }

            IEnumerable<UpdateObject<object>> updateObjectList;
            // Box spectral data can hold several entries per box. If any one of them is fetching,
            // the spectral data line is shown.
            if (state.BoxSpectralData.TryGetAllValues(_boxId, out updateObjectList))
            {
                if (updateObjectList.Any(x => x.IsFetching()))
                {
                    fetchingMessage.Append("Spectral Data");
                    fetchingMessage.Append(Environment.NewLine);
                }
            }

            // One line is added per library fetch in progress. Example: two fetching filters give
            // two lines, each naming its sensor and group title.
            foreach (var filter in state.ConfigureMineralClassMappingsLibraryData)
            {
                if (filter.Value.IsFetching())
                {
                    fetchingMessage.Append($"Mineral class mappings library for {filter.Key.Sensor} - {filter.Key.ClassificationGroup.GROUPTITLE}");
                    fetchingMessage.Append(Environment.NewLine);
                }
            }

            var currentLoadingMessage = fetchingMessage.ToString();
            // With nothing fetching the loader hides. Otherwise it lists each item in progress,
            // one per line.
            if (string.IsNullOrEmpty(currentLoadingMessage))
            {
                Loader.IsLoading = false;
                Loader.LoadingMessage = null;
                return;
            }

            // Example: with mappings and spectral data both fetching, the text is "Loading:"
            // followed by "Classification mappings" and "Spectral Data" on separate lines.
            Loader.LoadingMessage = "Loading:" + Environment.NewLine + currentLoadingMessage;
            Loader.IsLoading = true;
        }

        private void UpdateUploadMessage(SpectralClassificationState state)
        {
            // Upload and save messages apply only to borehole view, where edits and locks exist.
            if (_isInBoxView)
            {
                return;
            }

            // The parts are appended with no separator between them. An empty result means nothing
            // is saving, which makes IsUploading false.
            var fetchMessage = new StringBuilder();

            if (state.ClassificationMappings.IsSaving())
            {
                fetchMessage.Append("Saving classifications");
            }

            if (state.MineralGroup.IsBusy)
            {
                fetchMessage.Append("Saving mineral group");
            }

            if (state.BoreholeLock.IsSaving())
            {
                fetchMessage.Append("Updating editing rights");
            }

            if (state.SelectedDownStreamProducts.IsDeleting())
            {
                fetchMessage.Append("Deleting downstream products");
            }

            FetchMessage = fetchMessage.ToString();
            RaisePropertyChanged(() => IsUploading);
            RaisePropertyChanged(() => FetchMessage);
        }

        public void UpdateErrorMessage(SpectralClassificationState state, ProjectState projectState)
        {
            // Rebuilt from scratch on every update. Each failing part adds a heading, its message
            // and a blank line, and an empty result clears HasError.
            var errorMessage = new StringBuilder();
            if (state.ClassificationMappings.HasException())
            {
                errorMessage.Append("Classification mappings: " + Environment.NewLine + state.ClassificationMappings.ExceptionMessage());
                errorMessage.Append(Environment.NewLine);
                errorMessage.Append(Environment.NewLine);
            }

            if (state.SelectedSpectralClassificationFilter.HasException())
            {
                errorMessage.Append("Selected mineral filter: " + Environment.NewLine + state.SelectedSpectralClassificationFilter.ExceptionMessage());
                errorMessage.Append(Environment.NewLine);
                errorMessage.Append(Environment.NewLine);
            }

            if (state.EditableMineralClassMappings.HasException())
            {
                errorMessage.Append("Mineral class mappings: " + Environment.NewLine + state.EditableMineralClassMappings.ExceptionMessage());
                errorMessage.Append(Environment.NewLine);
                errorMessage.Append(Environment.NewLine);
            }

            if (projectState.SpectralClassification.ProjectMineralGroups.HasException())
            {
                errorMessage.Append("Project mineral groups: " + Environment.NewLine + projectState.SpectralClassification.ProjectMineralGroups.ExceptionMessage());
                errorMessage.Append(Environment.NewLine);
                errorMessage.Append(Environment.NewLine);
            }

            IEnumerable<UpdateObject<object>> updateObjectList;
            // For box spectral data, only the message of the first failing entry is shown.
            if (state.BoxSpectralData.TryGetAllValues(_boxId, out updateObjectList))
            {
                if (updateObjectList.Any(x => x.HasException()))
                {
                    errorMessage.Append("Spectral Data: " + Environment.NewLine + updateObjectList.FirstOrDefault(x => x.HasException()).ExceptionMessage());
                    errorMessage.Append(Environment.NewLine);
                    errorMessage.Append(Environment.NewLine);
                }
            }

            foreach (var filter in state.ConfigureMineralClassMappingsLibraryData)
            {
                if (filter.Value.HasException())
                {
                    errorMessage.Append($"Configure Mineral Class Mappings Library for {filter.Key.Sensor} - {filter.Key.ClassificationGroup.GROUPTITLE}: {Environment.NewLine}{ filter.Value.ExceptionMessage()}");
                    errorMessage.Append(Environment.NewLine);
                    errorMessage.Append(Environment.NewLine);
                }
            }
            if (state.MineralGroup.HasException())
            {
                errorMessage.Append("Saving Mineral Group: " + Environment.NewLine + state.MineralGroup.ExceptionMessage());
                errorMessage.Append(Environment.NewLine);
                errorMessage.Append(Environment.NewLine);
            }

            if (state.BoreholeLock.HasException())
            {
                errorMessage.Append("Editing rights: " + Environment.NewLine + state.BoreholeLock.ExceptionMessage());
                errorMessage.Append(Environment.NewLine);
                errorMessage.Append(Environment.NewLine);
            }

            if (state.SelectedDownStreamProducts.HasException())
            {
                errorMessage.Append("Downstream Products: " + Environment.NewLine + state.SelectedDownStreamProducts.ExceptionMessage());
                errorMessage.Append(Environment.NewLine);
                errorMessage.Append(Environment.NewLine);
            }

            // Only the first group error of each kind is shown, to keep the message short.
            if (_multiSomClassGroups?.Any(x=>x.ErrorMessage != null) ?? false)
            {
                var firstErrorMultiSom = _multiSomClassGroups.First(x => x.ErrorMessage != null);
                errorMessage.Append("Class Groups: " + Environment.NewLine + firstErrorMultiSom.ErrorMessage);
                errorMessage.Append(Environment.NewLine);
                errorMessage.Append(Environment.NewLine);
            }

            if (_multiSomClassGroups?.Any(x => x.BoxLibraryInfoErrorMessage != null) ?? false)
            {
                var firstErrorMultiSom = _multiSomClassGroups.First(x => x.BoxLibraryInfoErrorMessage != null);
                errorMessage.Append("Library Info: " + Environment.NewLine + firstErrorMultiSom.BoxLibraryInfoErrorMessage);
                errorMessage.Append(Environment.NewLine);
                errorMessage.Append(Environment.NewLine);
            }

            ErrorMessage = errorMessage.ToString();

            RaisePropertyChanged(() => ErrorMessage);
            RaisePropertyChanged(() => HasError);
        }

        private void UpdateExport(SpectralClassificationState state)
        {
            // The export action exists only for users allowed to edit, so without that permission
            // this does nothing.
            if (_exportHdrAndSlb == null)
            {
                return;
            }

            IEnumerable<UpdateObject<object>> updateObjectList;
            if (state.BoxSpectralData.TryGetAllValues(_boxId, out updateObjectList))
            {
                // Export is enabled only when every spectral download for the box is idle and none
                // failed. Nothing here disables it again.
                if (updateObjectList.All(x => x.IsBusy == false))
                {
                    if (updateObjectList.All(x => x.Exception == null))
                    {
                        _exportHdrAndSlb.IsEnabled = true;
                    }
                }
            }
        }

        private async Task<bool> UpdateBoxStateChanged(Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.BoxState boxState)
        {
            // Null class groups are dropped. A true result tells Update that the box has none yet
            // and that the rest of the update should be skipped.
            _multiSomClassGroups = boxState.ClassGroups.Values.Where(x => x != null).ToList();
            if (_multiSomClassGroups.Count == 0)
            {
                Loader.ErrorMessage = "The spectral data is not available yet.";
                DisableCollapsedActions();
                return true;
            }

            Loader.ErrorMessage = null;
            // If BoxLoader was showing a download, the new box state counts as its outcome: the
            // loader is cleared and the retriever reconfigured. The reconfigure still only acts if
            // _reconfigureBox is set.
            if (BoxLoader.IsLoading)
            {
                BoxLoader.ErrorMessage = null;
                BoxLoader.IsLoading = false;
                BoxLoader.CanRetry = false;
                await ConfigureBoxRetriever();
            }
            // With class groups present, the collapsed actions other than Add Library are enabled
            // again.
            EnableCollapsedActions();
            RaisePropertyChanged(() => HasClassGroups);
            RaisePropertyChanged(() => HasBoxClassificationGroups);
            RaiseShowSpectralControl();
            return false;
        }

        /// <summary>
        /// SOM levels are listed in ascending order for the chosen sensor. The previous level is
        /// kept when it still exists, otherwise the first level is used.
        /// </summary>
        private void UpdateBoxClassificationGroups()
        {
            if (_isInBoxView && _selectedSensor != null)
            {
                BoxClassificationGroups = _multiSomClassGroups.Where(x => x.Sensor == _selectedSensor.Sensor)
                    .Select(x => x.SomLevel)
                    .Distinct()
                    .OrderBy(x => x)
                    .Select(x =>
                    {
                        var somLevel = x;
                        // Each SOM level is paired with the first alias whose SOMLEVELNAME matches
                        // it, or with null when there is none.
                        return new SomLevelDisplayModel(x, _fileTypeAliases.FirstOrDefault(u => u.SOMLEVELNAME == somLevel));
                    })
                    .ToList();

                RaisePropertyChanged(() => BoxClassificationGroups);
                var boxClassificationGroup =
                    BoxClassificationGroups.FirstOrDefault(
                            x => x.SomLevel == _selectedBoxClassificationGroup?.SomLevel) ??
                    BoxClassificationGroups.FirstOrDefault();
                // The value goes through the setter, which ignores null. A level that the setter
                // accepts sets _reconfigureBox and calls ConfigureBoxRetriever.
                SelectedBoxClassificationGroup = boxClassificationGroup ?? BoxClassificationGroups.FirstOrDefault();
            }
        }

        /// <summary>
        /// Add Library is skipped here and there because its enabled state follows the visible
        /// range instead.
        /// </summary>
        private void DisableCollapsedActions()
        {
            foreach (var action in CollapsedActions)
            {
                if (action == _addFromLibraryAction)
                    continue;

                // Every other item that implements ICanEnable is switched, including the export
                // action when it exists.
                if (action is ICanEnable canEnable)
                    canEnable.IsEnabled = false;
            }
        }

        private void EnableCollapsedActions()
        {
            foreach (var action in CollapsedActions)
            {
                if (action == _addFromLibraryAction)
                    continue;

                if (action is ICanEnable canEnable)
                    canEnable.IsEnabled = true;
            }
        }
        
        private void UpdateEditableMineralClassMappings(SpectralClassificationState state)
        {
            if (state.SelectedSpectralClassificationFilter.Object == null || state.EditableMineralClassMappings.Object == null)
            {
                return;
            }

            // The group list is built for the sensor in the store's selected filter, not for
            // _selectedSensor, which UpdateFilterSelection has not updated yet at this point.
            var selectedSensor = state.SelectedSpectralClassificationFilter.Object.Sensor;

            _editableMineralClassMappings = state.EditableMineralClassMappings.Object;

            // Sensors appear once each, ordered by GetHyperSpectralIndex.
            var sensors = _editableMineralClassMappings.Select(x => x.Key)
                .Select(x => x.Sensor)
                .Distinct()
                .OrderBy(x => x.GetHyperSpectralIndex())
                .Select(x => new SensorDisplayModel(x)).ToList();

            var classificationGroups = _editableMineralClassMappings.Keys
                .Where(x => x.Sensor == selectedSensor)
                .Select(x => x.ClassificationGroup)
                .Select(x => x.ToDisplayModel(_fileTypeAliases))
                .OrderByDescending(x => x.Rank)
                .ToList();

            // The lists are rebuilt only when their contents differ, so bound selections are not
            // reset on every update.
            if (!Sensors.AreEqual(sensors, x => x.Sensor))
            {
                Sensors.Clear();
                foreach (var sensor in sensors)
                {
                    Sensors.Add(sensor);
                }
            }

            if (!ClassificationGroups.AreEqual(classificationGroups, x => x.ClassificationGroup))
            {
                ClassificationGroups.Clear();
                foreach (var classificationGroup in classificationGroups)
                {
                    ClassificationGroups.Add(classificationGroup);
                }

                RaisePropertyChanged(() => HasClassGroups);
            }
        }

        private async Task UpdateClassificationFilter(SpectralClassificationState state)
        {
            if (state.EditableMineralClassMappings.Object == null || state.SelectedSpectralClassificationFilter.Object == null)
            {
                return;
            }

            // The lists are rebuilt first because UpdateFilterSelection matches the selected
            // sensor and group against them by reference.
            UpdateEditableMineralClassMappings(state);
            await UpdateFilterSelection(state);
            RaiseShowSpectralControl();
        }
        
        /// <summary>
        /// Sensor and group are matched by reference against the display lists. Any change
        /// reconfigures the box retriever in box view, and a sensor change also rebuilds the SOM
        /// level list first.
        /// </summary>
        private async Task UpdateFilterSelection(SpectralClassificationState state)
        {
            if (state.SelectedSpectralClassificationFilter.Object == null)
            {
                return;
            }

            var selectedClassificationFilterGroup = state.SelectedSpectralClassificationFilter.Object.ClassificationGroup;
            var selectedClassificationFilterSensor = state.SelectedSpectralClassificationFilter.Object.Sensor;

            // A sensor or group that is not in the lists gives null, and that null is then stored
            // as the selection.
            var selectedSensor = Sensors.FirstOrDefault(x => x.Sensor == selectedClassificationFilterSensor);
            var classificationGroup =
                ClassificationGroups.FirstOrDefault(x => x.ClassificationGroup == selectedClassificationFilterGroup);

            var mustConfigureBoxRetriever = false;
            if (!ReferenceEquals(selectedSensor, _selectedSensor))
            {
                _selectedSensor = selectedSensor;
                RaisePropertyChanged(() => SelectedSensor);
                mustConfigureBoxRetriever = true;
                // The SOM level list is rebuilt only after _selectedSensor is stored, because
                // UpdateBoxClassificationGroups filters on it.
                UpdateBoxClassificationGroups();
            }

            if (!ReferenceEquals(classificationGroup, _selectedClassificationGroup))
            {
                _selectedClassificationGroup = classificationGroup;
                RaisePropertyChanged(() => SelectedClassificationGroup);
                RaisePropertyChanged(() => CanDeleteProducts);
                mustConfigureBoxRetriever = true;
            }

            if (mustConfigureBoxRetriever && _isInBoxView)
            {
                await ConfigureBoxRetriever();
            }
        }

        private void UpdateSelectedMineralLegends(SpectralClassificationState state)
        {
            // Example: two selected legends whose classes number 3 and 2 set the badge to "(2)"
            // and plot up to five series. Classes with near-zero reflectance are skipped.
            EditItemCount = state.SelectedClassificationMappings.Object.Count == 0 ? null : $"({state.SelectedClassificationMappings.Object.Count})";

            // The class series are replaced wholesale. Their colours were never taken from the
            // allocator, so nothing is released here.
            _selectedMineralGroupSpectralData.Clear();
            foreach (var mineralLegend in state.SelectedClassificationMappings.Object)
            {
                AddMineralLegendItemToSpectralData(state.LibraryRetriever, mineralLegend);
            }

            UpdateMaxAndMinYValues();

            RaisePropertyChanged(() => HasResults);
            RaiseAllSpectralSeriesChanged();
        }

        private void AddMineralLegendItemToSpectralData(IClassMeanLibraryRetriever libraryRetriever,
            EditableMineralClassMapping mineralLegend)
        {
            if (SelectedClassificationGroup == null || SelectedSensor == null)
            {
                return;
            }

            foreach (var classNumber in mineralLegend.ClassNumbers)
            {
                // Every class of a legend is drawn in the legend's colour, not the class's own
                // colour.
                AddClassNumberToSpectralData(libraryRetriever, classNumber, colour: mineralLegend.Colour);
            }
        }

        private void UpdateSelectedClassNumbers(SpectralClassificationState state)
        {
            // On the Edit tab each class is drawn in its own colour.
            _selectedMineralGroupSpectralData.Clear();
            foreach (var classNumber in state.SelectedClassNumbers.Object)
            {
                AddClassNumberToSpectralData(state.LibraryRetriever, classNumber);
            }

            // The shadow-selected class is plotted as well, unless it is already among the
            // selected classes, so it is never drawn twice.
            if (state.ShadowSelectedClassNumber != null && !state.SelectedClassNumbers.Object.Contains(state.ShadowSelectedClassNumber))
            {
                AddClassNumberToSpectralData(state.LibraryRetriever, state.ShadowSelectedClassNumber);
            }

            UpdateMaxAndMinYValues();

            RaisePropertyChanged(() => HasResults);
            RaiseAllSpectralSeriesChanged();
        }

        /// <summary>
        /// Returns null when the selection is incomplete or the class has no library, false when
        /// all reflectance values are near zero, and true when a series was added. The callers here
        /// ignore the result.
        /// </summary>
        private bool? AddClassNumberToSpectralData(IClassMeanLibraryRetriever libraryRetriever, ClassNumber classNumber, IHaveColour colour = null)
        {
            if (SelectedClassificationGroup == null || SelectedSensor == null)
            {
                return null;
            }
            var newDataLibrary = libraryRetriever.LibraryForClass(classNumber.Number);
            if (newDataLibrary != null)
            {
                // May be so small as to have no distinctive data in any channel.
                if (newDataLibrary.HyperspectralData.Reflectance.All(x => x < double.Epsilon))
                {
                    return false;
                }

                var spectralSeries = CreateSpectralSeries(newDataLibrary);
                if (colour != null)
                {
                    spectralSeries.SetColor(colour.R, colour.G, colour.B);
                }
                else
                {
                    spectralSeries.SetColor(classNumber.Colour.R, classNumber.Colour.G, classNumber.Colour.B);
                }
                spectralSeries.RemoveCommand = new MvxCommand(() =>
                {
                    RemoveSelectedSeries(spectralSeries);
                    RaiseAllSpectralSeriesChanged();
                });
                _selectedMineralGroupSpectralData.Add(spectralSeries);
                // After a reset, the first class series plotted sets the wavelength limits.
                EnsureDataIsVisible(spectralSeries.HyperspectralData);
                return true;
            }

            return null;
        }

        private void UpdateUnsavedMineralClassMappings(SpectralClassificationState state)
        {
            // The Object of UnsavedMineralClassMappings must not be null here.
            UnsavedItemCount = state.UnsavedMineralClassMappings.Object.Count == 0 ? null : $"({state.UnsavedMineralClassMappings.Object.Count})";
            RaisePropertyChanged(() => UnsavedItemCount);
        }

        private void UpdateLock(SpectralClassificationState state)
        {
            if (state.BoreholeLock.Object != null)
            {
                // A null lock object leaves IsLockMine unchanged, and a missing IsMine counts as
                // false.
                IsLockMine = state.BoreholeLock.Object.IsMine.GetValueOrDefault() ? true : false;
            }

            RaisePropertyChanged(() => IsLockMine);
        }

        private void UpdateSelectedTabControlItem(SpectralClassificationState state)
        {
            if (SelectedTabControlItem != state.SelectedTabControl)
            {
                // Copying the store's tab here is how the dispatches from the tab flag setters
                // take effect in this view model.
                SelectedTabControlItem = state.SelectedTabControl;

                RaisePropertyChanged(() => IsPreviewTabItemSelected);
                RaisePropertyChanged(() => IsEditTabItemSelected);
                RaisePropertyChanged(() => IsMineralGroupMixingTabItemSelected);
                RaisePropertyChanged(()=>IsAddMineralGroupTabItemSelected);
                RaisePropertyChanged(() => IsQaQcTabItemSelected);
                RaisePropertyChanged(() => IsProductsTabItemSelected);
                RaisePropertyChanged(() => CanDeleteProducts);
            }
        }

        private void UpdateSelectText(SpectralClassificationState state)
        {
            RaisePropertyChanged(() => ShowSelectText);

            if (ShowSelectText)
            {
                // The Edit tab asks for a class and every other tab asks for a mineral group,
                // matching what Update plots for each tab.
                var currentSelectText = state.SelectedTabControl == SpectralTabItem.EditTabItem ? "Select a class to view spectral data" : "Select mineral group to view spectral data";
                if (SelectText != currentSelectText)
                {
                    SelectText = currentSelectText;
                    RaisePropertyChanged(() => SelectText);
                }
            }
        }

        /// <summary>
        /// Because this override is async void, it returns to its caller at the first await that
        /// does not finish at once, and the rest runs later. A following store update can therefore
        /// begin before this one ends.
        /// </summary>
        protected override async void Update(AppState appState)
        {
            Initialize(appState);

            var projectState = AppStateSelectors.GetProject(appState, _projectId);
            var borehole = AppStateSelectors.GetBorehole(appState, _projectId, _boreholeId);
            
            // Stops when the borehole is not a loaded BoreholeState or the project cannot be
            // found.
            if (!(borehole is BoreholeState boreholeState) || projectState == null)
            {
                return;
            }

            var state = boreholeState.SpectralClassification;
            var boxState = AppStateSelectors.GetBoxState(appState, _projectId, _boreholeId, _boxId);
            if (boxState == null)
            {
                return;
            }

            // In box view a change of navigated box keeps the panel but drops every pinned point
            // and the SOM level choice, then forces a redraw and a retriever reconfigure for the
            // new box.
            if (_isInBoxView && appState.NavigationState.BoxId != _boxId &&
                appState.NavigationState.BoxId != null &&
                AppStateSelectors.GetBoxState(appState, _projectId, _boreholeId, appState.NavigationState.BoxId) != null)
            {
                _boxId = appState.NavigationState.BoxId;
                _selectedBoxSpectralData.Clear();
                _selectedBoxClassificationGroup = null;
                BoxClassificationGroups = null;
                _mustRedraw = true;
                _reconfigureBox = true;

                boxState = AppStateSelectors.GetBoxState(appState, _projectId, _boreholeId, _boxId);
                await UpdateBoxStateChanged(boxState);
                UpdateBoxClassificationGroups();
                await ConfigureBoxRetriever();
            }
            // _mustRedraw lets LoadBoxLibraryInfo and a box change force this step even when
            // ChangedDate has not moved.
            if (DidChange(boxState.ChangedDate, "boxState.ChangedDate") || _mustRedraw)
            {
                _mustRedraw = false;
                // A true result means the box has no class groups yet; the rest of the update is
                // skipped, leaving the loader error shown.
                if (await UpdateBoxStateChanged(boxState))
                {
                    return;
                }
            }


            UpdateExport(state);
            // A new mineral filter invalidates the wavelength and value ranges, so they are reset
            // and taken again from the next series plotted.
            if (DidChange(state.SelectedSpectralClassificationFilter.LastUpdated, "Reset Data After Filter is changed"))
            {
                ResetData();
            }

            // The two tuple-style DidChange calls are combined with a non-short-circuit "|" so
            // that both change trackers record their current stamps on every pass; with "||" the
            // project-state stamp would not be read whenever the first check is true, and its next
            // change could then be missed.
            if (DidChange(state.ClassificationMappings.LastUpdated("EditableMineralClassMappingsLastUpdated"), state.SelectedSpectralClassificationFilter.LastUpdated("SelectedClassificationFilterLastUpdated")) | DidChange(projectState.LastUpdated, "projectState"))
            {
                // The aliases are stored first because UpdateClassificationFilter builds the group
                // display models with them.
                _fileTypeAliases = projectState.FileTypeAliases;
                await UpdateClassificationFilter(state);
            }

            // The Edit tab plots selected class numbers; every other tab plots selected mineral
            // legends. Only one of these two blocks can run per update.
            if (state.SelectedTabControl != SpectralTabItem.EditTabItem && DidChange(state.SelectedClassificationMappings.LastUpdated("state.SelectedMineralLegendsLastUpdated"), state.ClassificationMappings.LastUpdated("UpdateSelectedMineralLegends-state.ClassificationMappings")))
            {
                UpdateSelectedMineralLegends(state);
            }
            if (state.SelectedTabControl == SpectralTabItem.EditTabItem && DidChange(state.SelectedClassNumbers.LastUpdated("state.SelectedClassNumbersLastUpdated"), state.ClassificationMappings.LastUpdated("UpdateSelectedClassNumbers-state.ClassificationMappings")))
            {
                UpdateSelectedClassNumbers(state);
            }

            if (DidChange(state.UnsavedMineralClassMappings.LastUpdated, "state.UnsavedMineralClassMappingsLastUpdated"))
            {
                // Refreshes the unsaved badge only when the unsaved mappings' stamp moves.
                UpdateUnsavedMineralClassMappings(state);
            }
            
            if (DidChange(state.BoreholeLock.LastUpdated, "BoreholeLockLastUpdated"))
            {
                // Refreshes the lock only when the lock's stamp moves, such as after a poll from
                // the timer.
                UpdateLock(state);
            }
            // The remaining steps run on every update, whatever the stamps say.
            UpdateSelectedTabControlItem(state);

            UpdateLoadingIndicator(state, projectState);
            UpdateUploadMessage(state);
            UpdateErrorMessage(state, projectState);

            UpdateSelectText(state);

            RaiseShowSpectralControl();
        }

        /// <summary>
        /// Only runs after a SOM level or navigation change has set _reconfigureBox. It resets the
        /// ranges before the early return, so ranges are cleared even when selection is incomplete.
        /// </summary>
        private async Task ConfigureBoxRetriever()
        {
            if (!_reconfigureBox)
            {
                return;
            }

            ResetData();

            if (SelectedBoxClassificationGroup == null || SelectedSensor == null || SelectedBoxMultiSom == null)
            {
                return;
            }

            var selectedMultiSom = SelectedBoxMultiSom;
            // BoxLoader mirrors the group's own fetching and error state.
            BoxLoader.IsLoading = SelectedBoxMultiSom.IsFetching;
            BoxLoader.ErrorMessage = SelectedBoxMultiSom.ErrorMessage;

            RaisePropertyChanged(() => ShowSelectText);

            // Data is downloaded through BoxLoader when it is absent or older than an hour while
            // online. Otherwise the local copy configures the retriever. An errored or fetching
            // group does not start a second download.
            if (ShouldDownloadData(_connectivity, selectedMultiSom))
            {
                if (selectedMultiSom.ErrorMessage == null && !selectedMultiSom.IsFetching)
                {
                    // BoxLoader.Start leads to DownloadSelectedBoxMultiSomData, which queues the
                    // download job.
                    BoxLoader.Start();                        
                }
            }
            else
            {
                // Configuring the retriever lets LibraryForPoint answer for this box and class
                // group.
                await _boxLibraryRetriever.Configure(_boxId, selectedMultiSom);
            }

            // Pinned points are re-read at their positions for the new SOM level. Points with no
            // library there are collected first and removed afterwards, because the list cannot
            // change while it is being looped.
            var boxSpectralData = new List<HyperspectralSeries>();
            foreach (var series in _selectedBoxSpectralData)
            {
                var point = series.Position;
                var newDataLibrary = _boxLibraryRetriever.LibraryForPoint(point.X, point.Y);

                if (newDataLibrary != null)
                {
                    // The same series object is kept, so its position and remove command stay in
                    // place while its data and title change.
                    series.ChangeTo(newDataLibrary.HyperspectralData, newDataLibrary.LibraryTitle, SelectedSensor.Sensor);

                    EnsureDataIsVisible(series.HyperspectralData);
                }
                else
                {
                    boxSpectralData.Add(series);
                }
            }

            foreach (var series in boxSpectralData)
            {
                // Each removal also publishes a removal event, so the box view drops the marker
                // for that point.
                RemoveBoxSelectedSeries(series);
            }

            RaisePropertyChanged(() => HasResults);
            RaiseAllSpectralSeriesChanged();
            RaisePropertyChanged(() => ShowSelectText);
        }

        /// <summary>
        /// This is BoxLoader's start and retry action. It returns when no class group matches the
        /// current sensor and SOM level.
        /// </summary>
        private void DownloadSelectedBoxMultiSomData()
        {
            if (SelectedBoxMultiSom == null)
            {
                return;
            }

            DownloadSpectralDataForClassGroup job = null;

            // The ids are copied into locals so that the completion message names the box the job
            // was started for, even if the panel moves to another box meanwhile.
            var projectId = _projectId;
            var currentBoxId = _boxId;
            var boxId = _boxId;
            var currentBoreholeId = _boreholeId;

            // A group that already has a job which is not Complete is not queued again. A
            // completed job is replaced, so a retry downloads again.
            if (_jobs.TryGetValue(SelectedBoxMultiSom, out job))
            {
                if (job.Status != IXTADOR.Shared.Services.JobManager.Jobs.JobStatus.Done)
                {
                    return;
                }
            }

            job = new DownloadSpectralDataForClassGroup(_spectralFileRetriever, boxId, SelectedBoxMultiSom);
            // The job is stored before anything is dispatched, so a second call made meanwhile
            // finds it and returns.
            _jobs[SelectedBoxMultiSom] = job;
            // The callback builds the completion message once the job finishes, using the ids
            // captured above.
            var scheduleJobMessage = new ScheduleJobMessage(job, completedJob => new BoxDownloadJobCompleted(projectId, currentBoreholeId, currentBoxId, completedJob));
            // The started action is dispatched before the job is scheduled.
            Dispatch(new DownloadSpectralDataStarted(projectId, currentBoreholeId, currentBoxId, SelectedBoxMultiSom, job));
            Dispatch(scheduleJobMessage);
        }
        
        /// <summary>
        /// Downloaded data is treated as fresh offline no matter its age. Online it is refreshed
        /// after 60 minutes. LastUpdated must be set whenever Downloaded is true.
        /// </summary>
        private static bool ShouldDownloadData(IConnectivityWatcher connectivity, MultiSomClassGroupState selectedSomClassGroupState)
        {
            if (selectedSomClassGroupState == null || selectedSomClassGroupState.Downloaded == false)
            {
                return true;
            }

            var downloadDate = selectedSomClassGroupState.LastUpdated.Value;
            if (connectivity.IsOnline)
            {
                // Example: online, a copy downloaded 90 minutes ago is fetched again, while one
                // from 30 minutes ago is kept. The age is measured against local time.
                return downloadDate < DateTime.Now.AddMinutes(-60);
            }

            return false;
        }

        private void SpecifyDepth()
        {
            // The dialog receives the visible window truncated to whole wavelengths.
            if (_viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(SpecifyDepthViewModel), null, null), null) is SpecifyDepthViewModel dialog)
            {
                // Example: a window of 450.7..2499.9 opens the dialog with 450 and 2499.
                dialog.RangeStart = (int)_visibleStartX;
                dialog.RangeEnd = (int)_visibleEndX;
                var show = new MvxDialogHint(dialog);
                ChangePresentation(show);
            }
        }

        private void AddFromLibrary()
        {
            if (SelectedSensor == null)
            {
                return;
            }

            var bundle = new MvxBundle();
            // The sensor is passed as its integer value in text under the key "sensor", so the
            // dialog can read it from its bundle.
            bundle.Data.Add("sensor", ((int)_selectedSensor.Sensor).ToString());

            if (_viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(SelectFromLibraryViewModel), bundle, null), null) is SelectFromLibraryViewModel selectFromDialog)
            {
                // Normalize is forced on before the preview is built, so the library dialog
                // compares normalized spectra.
                Normalize = true;

                // The preview gets copies of the current graph settings. The series list is copied
                // into a new collection, while the series objects themselves are shared.
                var graphViewModel = new SpectralGraphPreviewViewModel
                {
                    MinValue = MinValue,
                    MaxValue = MaxValue,
                    VisibleStartX = VisibleStartX,
                    VisibleEndX = VisibleEndX,
                    AllSpectralSeries = new ObservableCollection<HyperspectralSeries>(AllSpectralSeries),
                    XStep = XStep,
                    ApplyHull = ApplyHull,
                    MinWaveLength = _minWaveLength,
                    MaxWaveLength = _maxWaveLength
                };
                selectFromDialog.ForSpectralGraph = graphViewModel;
                var show = new MvxDialogHint(selectFromDialog);
                ChangePresentation(show);
            }
        }

        private void ExportHdrAndSlb()
        {
            if (SelectedSensor == null || SelectedClassificationGroup == null)
            {
                return;
            }

            // The export covers the current project, borehole and box for the selected sensor and
            // classification group.
            _exporter.Export(_projectId, _boreholeId, _boxId, SelectedSensor.Sensor, SelectedClassificationGroup.ClassificationGroup);
        }
    }
}
