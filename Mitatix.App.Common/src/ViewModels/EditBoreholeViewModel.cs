/*
 * Drives an editor for one borehole's pixel size, length unit and spatial sensor groups, fed from
 * a Redux-style store of AppState. The first Update call reads the project and borehole ids from
 * the navigation state and starts LoadStatus, whose handler dispatches a fetch of the spatial
 * groups. Later updates refresh the pixel size and unit when the borehole changes and rebuild the
 * group list when its spatial groups change. They also map the store's busy and error flags onto
 * the LoadStatus and SaveStatus loaders. Accepting dispatches save actions only for the parts that
 * differ from what was loaded, and the view closes once saving ends.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.PhotoUploads;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using System.Collections.Generic;
using IXTADOR.Shared.Services.SpatialGroups;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Actions;


namespace Mitatix.App.Common.ViewModels
{
    /// <summary>
    /// One sensor as shown in a group: its display name and the Sensor value it maps to.
    /// </summary>
    public class SpatialDisplayItem
    {
        public string Name { get; set; }
        public Sensor Sensor { get; set; }
    }
    
    /// <summary>
    /// One group in the spatial-group editor, holding its name, editing state and sensors; each
    /// setter raises PropertyChanged only when the value actually changes. IsBaseGroup marks the
    /// group built from the borehole's image products, which holds every sensor not claimed by a
    /// saved group.
    /// </summary>
    public class SpatialGroupDisplayModel
        : INotifyPropertyChanged
    {
        private string _name;
        private bool _isEditing;
        private string _editName;
        private bool isBaseGroup;

        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                if (_isEditing != value)
                {
                    _isEditing = value;
                    OnPropertyChanged(nameof(IsEditing));
                }
            }
        }

        public string EditName
        {
            get => _editName;
            set
            {
                if (_editName != value)
                {
                    _editName = value;
                    OnPropertyChanged(nameof(EditName));
                }
            }
        }
        
        public bool IsBaseGroup
        {
            get => isBaseGroup;
            set {
                if (isBaseGroup == value) return;
                isBaseGroup = value;
                OnPropertyChanged(nameof(IsBaseGroup));
            }
        }
        private ObservableCollection<SpatialDisplayItem> spatialItems = new ObservableCollection<SpatialDisplayItem>();

        public ObservableCollection<SpatialDisplayItem> SpatialItems
        {
            get => spatialItems;
            set {
                if (Equals(spatialItems, value)) return;
                spatialItems = value;
                OnPropertyChanged(nameof(SpatialItems));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public partial class EditBoreholeViewModel :
        MvxComponent<AppState>
    {
        private double _pixelSize;
        private ObservableCollection<SelectableMeasurementUnit> _availableMeasurementUnits =
            new ObservableCollection<SelectableMeasurementUnit>();
        private SelectableMeasurementUnit _selectedMeasurementUnit;
        private ObservableCollection<SpatialGroupDisplayModel> _spatialGroups = new ObservableCollection<SpatialGroupDisplayModel>();
        /// <summary>
        /// Spatial groups as last read from the store; AnythingChanged and SaveHandler compare the
        /// edited SpatialGroups against this list.
        /// </summary>
        private List<SpatialGroupDto> _originalSpatialGroups;
        private string _projectId;
        private string _boreholeId;
        private LoaderViewModel _loadStatus;
        private LoaderViewModel _saveStatus;
        /// <summary>
        /// Values last loaded from the borehole, used as the baseline for change detection; both
        /// stay null until HandlePixelSizeUpdated runs.
        /// </summary>
        private double? _initialPixelSize;
        private bool? _initialIsInFeet;
        /// <summary>
        /// Makes Initialize run once, on the first Update.
        /// </summary>
        private bool _initialized;

        public double PixelSize
        {
            get => _pixelSize;
            set
            {
                if (_pixelSize == value) return;
                _pixelSize = value;
                // Raising AcceptCommand makes bindings fetch it again; its getter builds a new
                // command on each read.
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => PixelSize);
            }
        }

        public ObservableCollection<SelectableMeasurementUnit> AvailableMeasurementUnits
        {
            get => _availableMeasurementUnits;
            set
            {
                if (Equals(_availableMeasurementUnits, value)) return;
                _availableMeasurementUnits = value;
                RaisePropertyChanged(() => AvailableMeasurementUnits);
            }
        }

        public SelectableMeasurementUnit SelectedMeasurementUnit
        {
            get => _selectedMeasurementUnit;
            set
            {
                if (Equals(_selectedMeasurementUnit, value)) return;
                _selectedMeasurementUnit = value;
                // Both radio flags derive from the selected unit, so they are refreshed along with
                // it.
                RaisePropertyChanged(() => IsMetersSelected);
                RaisePropertyChanged(() => IsFeetSelected);
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => SelectedMeasurementUnit);
                RaisePropertyChanged(() => IsMetersSelected);
                RaisePropertyChanged(() => IsFeetSelected);
            }
        }
        
        public bool IsMetersSelected
        {
            // A null selection makes both IsMetersSelected and IsFeetSelected false.
            get => _selectedMeasurementUnit?.InFeet == false;
            set
            {
                if (IsMetersSelected == value) return;
                // Setting false changes nothing but the notification; setting true selects the
                // first unit with InFeet false.
                if (value)
                {
                    SelectedMeasurementUnit = AvailableMeasurementUnits.FirstOrDefault(x=>!x.InFeet);
                }
                RaisePropertyChanged(() => IsMetersSelected);
            }
        }

        public bool IsFeetSelected
        {
            get => _selectedMeasurementUnit?.InFeet ?? false;
            set
            {
                if (IsFeetSelected == value) return;
                if (value)
                {
                    SelectedMeasurementUnit = AvailableMeasurementUnits.FirstOrDefault(x=>x.InFeet);
                }
                RaisePropertyChanged(() => IsFeetSelected);
            }
        }

        public ObservableCollection<SpatialGroupDisplayModel> SpatialGroups
        {
            get => _spatialGroups;
            set
            {
                if (Equals(_spatialGroups, value)) return;
                _spatialGroups = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => SpatialGroups);
            }
        }
        
        public EditBoreholeViewModel(IStore<AppState> store) : base(store)
        {
            Store = store;

            // Meters is added first, so index 0 is meters; that index is the default here and the
            // fallback in HandlePixelSizeUpdated.
            AvailableMeasurementUnits.Add(new SelectableMeasurementUnit
            {
                DisplayText = "Meters",
                ShortLabel = "m",
                InFeet = false
            });
            
            AvailableMeasurementUnits.Add(new SelectableMeasurementUnit
            {
                DisplayText = "Feet",
                ShortLabel = "ft",
                InFeet = true
            });
            
            SelectedMeasurementUnit = AvailableMeasurementUnits[0];

            // The loaders are built around LoadHandler and SaveHandler; Initialize starts the
            // first and Accepted the second.
            LoadStatus = new LoaderViewModel(LoadHandler)
            {
                IsLoading = false,
                LoadingMessage = "Loading Borehole..."
            };

            SaveStatus = new LoaderViewModel(SaveHandler)
            {
                IsLoading = false,
                LoadingMessage = "Saving Borehole..."
            };
        }

        public LoaderViewModel LoadStatus
        {
            get => _loadStatus;
            set
            {
                if (Equals(_loadStatus, value)) return;
                _loadStatus = value;
                RaisePropertyChanged(() => IsBusy);
                RaisePropertyChanged(() => LoadStatus);
            }
        }
        
        public LoaderViewModel SaveStatus
        {
            get => _saveStatus;
            set
            {
                if (Equals(_saveStatus, value)) return;
                _saveStatus = value;
                RaisePropertyChanged(() => IsBusy);
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => SaveStatus);
            }
        }

        public bool IsBusy
        {
            // Computed from the HasInfo of either loader rather than stored, so it is re-raised
            // after each status update and dispatch.
            get { return LoadStatus.HasInfo || SaveStatus.HasInfo; }
        }
        
        public ICommand CancelCommand
        {
            get { return new MvxCommand(Canceled); }
        }

        public ICommand AcceptCommand
        {
            get { return new MvxCommand(Accepted); }
        }

        public IStore<AppState> Store { get; }
        private void Initialize(AppState state)
        {
            // Ids are taken once from the navigation state; later navigation changes do not
            // retarget this editor.
            if (_initialized) return;
            _initialized = true;

            _projectId = state.NavigationState.ProjectId;
            _boreholeId = state.NavigationState.BoreholeId;

            LoadStatus.Start();
        }

        protected override void Update(AppState state)
        {
            // Without both ids, or when the project or borehole is absent from the state, the
            // update stops before touching any field or loader status.
            Initialize(state);

            if (_projectId == null) return;
            if (_boreholeId == null) return;
            
            var project = state.GetProject(_projectId);
            if (project == null) return;

            var borehole = state.GetBorehole(_projectId, _boreholeId);
            if (borehole == null) return;

            
            // HandlePixelSizeUpdated runs only when DidChange reports the borehole's LastUpdated
            // as changed, so edits to PixelSize and the unit survive updates that leave the
            // borehole untouched.
            if (DidChange(borehole.LastUpdated, nameof(BoreholeState)))
            {
                HandlePixelSizeUpdated(state);
            }
            
            // The group list is rebuilt only when DidChange reports a new LastUpdated for the
            // override spatial groups, which keeps edits in SpatialGroups across unrelated
            // updates.
            if (DidChange(borehole.OverrideSpatialGroups.LastUpdated(nameof(BoreholeState.OverrideSpatialGroups))))
            {
                HandleSpatialGroupsChanged(state);
            }
            
            UpdateStatus(project, borehole);
        }

        private void UpdateStatus(
            ProjectState projectState,
            BoreholeState boreholeState)
        {
           // Captured before recomputing, so a change from having info to having none can be
           // detected below.
           var wasSaving = SaveStatus.HasInfo;
           // Any pending pixel size, unit or spatial-group save keeps the save loader busy.
           SaveStatus.IsLoading = projectState.IsUpdatingPixelSize ||
                                  boreholeState.IsUpdatingPixelSize ||
                                  boreholeState.IsUpdatingIsInFeet||
                                  boreholeState.OverrideSpatialGroups.IsSaving();

           // Errors are joined with " | ": a pixel-size error "A" and a unit error "B" become "A |
           // B".
           var saveError = "";
           if (projectState.PixelUpdateError != null)
           {
               saveError += projectState.PixelUpdateError;
           }
           if (boreholeState.IsInFeetUpdateError != null)
           {
               if(saveError != "") saveError += " | ";
               saveError += boreholeState.IsInFeetUpdateError;
           }

           if (boreholeState.OverrideSpatialGroups.HasException())
           {
               // A spatial-group exception counts as a save error only when the failed activity
               // was a save; a fetch failure goes to the load error below.
               if (boreholeState.OverrideSpatialGroups.Activity == UpdateActivity.Save)
               {
                   if(saveError != "") saveError += " | ";
                   saveError += boreholeState.OverrideSpatialGroups.Exception.Message;
               }
           }
           
           SaveStatus.ErrorMessage = saveError;
           
           // Save info disappearing after being present is the signal that saving finished, and
           // the editor then closes itself.
           if (wasSaving && !SaveStatus.HasInfo)
           {
               Close(this);
           }

            
            // While boreholes or spatial groups are still being fetched, the loading state takes
            // priority and the load error is left as it was.
            if (projectState.IsFetchingBoreholes ||
                boreholeState.OverrideSpatialGroups.IsFetching())
            {
                LoadStatus.LoadingMessage = "Loading Borehole...";
                LoadStatus.IsLoading = true;
            }
            else 
            {
                var loadError = "";
                LoadStatus.IsLoading = false;
                if (projectState.ErrorMessage != null)
                {
                    loadError += projectState.ErrorMessage;
                }

                if (boreholeState.OverrideSpatialGroups.HasException())
                {
                    if (boreholeState.OverrideSpatialGroups.Activity == UpdateActivity.Fetch)
                    {
                        if(loadError != "") loadError += " | ";
                        loadError += boreholeState.OverrideSpatialGroups.Exception.Message;
                    }
                }

                LoadStatus.ErrorMessage = loadError;
            }

            RaisePropertyChanged(()=>IsBusy);
        }

        private void HandleSpatialGroupsChanged(AppState state)
        {
            var project = state.GetProject(_projectId);
            if (project == null) return;

            var borehole = state.GetBorehole(_projectId, _boreholeId);
            if (borehole == null) return;

            // The stored groups are captured before the image-product check, so the change
            // baseline updates even when the list below is not rebuilt.
            _originalSpatialGroups = borehole.OverrideSpatialGroups.Object;
            
            var products = borehole?.ImageProducts;
            if (products == null) return;
            
            // Rebuilds the list from scratch, discarding any unsaved edits to SpatialGroups.
            SpatialGroups.Clear();
        
            // The base group first receives one item per image-product sensor; each saved group,
            // taken in Order, then moves matching items out of it. With sensors X, Y and Z and a
            // saved group holding Y, the base group ends with X and Z and the saved group with Y.
            var baseSpatialGroup = new SpatialGroupDisplayModel {Name = "Base Spatial Groups", IsBaseGroup = true};
            foreach (var sensor in products.Sensors)
            {
                var spatialItem = new SpatialDisplayItem
                {
                    Name = sensor.Name,
                    Sensor = sensor.Name.ToEnum(Sensor.ComProfile)
                    
                };
                baseSpatialGroup.SpatialItems.Add(spatialItem);
            }
            SpatialGroups.Add(baseSpatialGroup);
            
            if (_originalSpatialGroups != null)
            {
                foreach (var spatialGroup in _originalSpatialGroups.OrderBy(x => x.Order))
                {
                    var spatialGroupModel = new SpatialGroupDisplayModel
                    {
                        Name = spatialGroup.Name
                    };
                
                    foreach (var sensor in spatialGroup.Sensors)
                    {
                        // A sensor not found in the base group, because no image product has it or
                        // an earlier group already took it, still gets its own item named from the
                        // enum value.
                        var spatialItem = baseSpatialGroup.SpatialItems.FirstOrDefault(s=>s.Sensor ==sensor);
                        if (spatialItem != null)
                        {
                            baseSpatialGroup.SpatialItems.Remove(spatialItem);
                            spatialGroupModel.SpatialItems.Add(spatialItem);
                        }
                        else
                        {
                            spatialItem = new SpatialDisplayItem
                            {
                                Name = sensor.ToString(),
                                Sensor = sensor
                    
                            };
                            spatialGroupModel.SpatialItems.Add(spatialItem);
                        }
                    }

                    SpatialGroups.Add(spatialGroupModel);
                }
            }
        }

        private void HandlePixelSizeUpdated(AppState state)
        {
            var project = state.GetProject(_projectId);
            if (project == null) return;

            var borehole = state.GetBorehole(_projectId, _boreholeId);
            if (borehole == null) return;
            
            // The nullable original is kept for comparison, while the editable PixelSize shows 0
            // when none is stored. Since 0 compared with a null baseline is unequal, such a
            // borehole counts as changed, and a save dispatches 0.
            _initialPixelSize = borehole.PixelSize;
            PixelSize = borehole.PixelSize.GetValueOrDefault();

            // A missing IsInFeet is treated as false, so the baseline is never null after this and
            // meters is selected.
            _initialIsInFeet = borehole.IsInFeet.GetValueOrDefault();
            SelectedMeasurementUnit = AvailableMeasurementUnits.FirstOrDefault(x =>
                                          x.InFeet == _initialIsInFeet.GetValueOrDefault()) ??
                                      AvailableMeasurementUnits[0];
        }

        #region Commands

        private void Accepted()
        {
            // AnythingChanged compares against the values last loaded from the store; with no
            // difference the editor asks to close.
            if(!AnythingChanged()) 
                Close(this);
            SaveStatus.Start();
        }

        #endregion

        /// <summary>
        /// True when the pixel size, the unit or the spatial groups differ from those last loaded
        /// from the store.
        /// </summary>
        private bool AnythingChanged()
        {
            return PixelSize != _initialPixelSize ||
                   SelectedMeasurementUnit?.InFeet != _initialIsInFeet ||
                   SpatialGroups.AreUpdated(_originalSpatialGroups);
        }

        /// <summary>
        /// Saves only what changed: the pixel size, the unit and the spatial groups each go
        /// through their own action.
        /// </summary>
        private void SaveHandler()
        {
            if (PixelSize != _initialPixelSize)
            {
                Dispatch(Components.ActionsCreator.UpdateBoreholePixelSize(_projectId, _boreholeId, PixelSize));
            }

            // A null selection skips the unit update; before any load _initialIsInFeet is null, so
            // any selected unit differs from it.
            if (SelectedMeasurementUnit != null && SelectedMeasurementUnit.InFeet != _initialIsInFeet)
            {
                Dispatch(Components.ActionsCreator.UpdateBoreholeIsInFeet(_projectId, _boreholeId, SelectedMeasurementUnit.InFeet));
            }

            if (SpatialGroups.AreUpdated(_originalSpatialGroups))
            {
                // GetUpdated produces, through its out parameter, the group list the save action
                // receives.
                SpatialGroups.GetUpdated(_originalSpatialGroups, out var updatedGroups);
                // ISpatialGroupStore is resolved from the MvvmCross container each time the action
                // is created.
                Dispatch(new SaveSpatialGroupsAction(_projectId, _boreholeId, updatedGroups, Mvx.Resolve<ISpatialGroupStore>()));
            }

            RaisePropertyChanged(() => IsBusy);
        }

        private void LoadHandler()
        {
            // Dispatched with the ids captured in Initialize, which started this loader.
            Dispatch(new FetchSpatialGroupsAction(_projectId, _boreholeId, Mvx.Resolve<ISpatialGroupStore>()));
            RaisePropertyChanged(() => IsBusy);
        }

        private void Canceled()
        {
            // Leaves without dispatching anything, so edits never reach the store.
            Close(this);
        }
        
        
    }
}
