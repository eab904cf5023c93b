/*
 * Lets the user review photo files to upload, loads their size and image dimensions, checks each
 * borehole's depth ranges and steps through the resulting errors. Input starts a background load
 * through Loader, which refills Files and then runs UpdateErrors. Each file's PropertyChanged is
 * hooked through Files' CollectionChanged, so edits to depths or to the removal flag run
 * validation again, and that rebuilds the error list behind the navigation commands. Update runs
 * on app state changes: it resolves borehole ids and names against the project, requests missing
 * borehole details, and once every borehole has data it attaches the box lists to the files.
 */
using IXTADOR.Shared.Services.Files;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project;

namespace Mitatix.App.Common.Components.PhotoUploads.PhotoUploadsWizard
{
    /// <summary>
    /// Wizard step shown as "Box Info"; its Index is 3.
    /// </summary>
    public class BoxSelection_PhotoUploadsWizardViewModel : Step<AppState, PhotoUploadsWizardContext>
    {
        public override string Label => "Box Info";

        public ObservableCollection<FileToUpload> Files
        {
            get => _files;
            set
            {
                if (Equals(_files, value)) return;
                _files = value;
                // The sort command depends on the collection's contents, so bindings to it are
                // refreshed together with Files.
                RaisePropertyChanged(() => SortByDepthToggleCommand);
                RaisePropertyChanged(() => Files);
            }
        }

        /// <summary>
        /// Used only during the background load, to check that each file exists, read its size and
        /// read its dimensions when they are not yet known.
        /// </summary>
        private readonly IImageFileHandler _fileHandler;

        /// <summary>
        /// True from the first borehole-details dispatch in Update until every collected borehole
        /// reports HasData.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        public LoaderViewModel Loader
        {
            get => _loader;
            set
            {
                if (Equals(_loader, value)) return;
                _loader = value;
                RaisePropertyChanged(() => Loader);
            }
        }

        private ObservableCollection<FileToUpload> _files = new ObservableCollection<FileToUpload>();
        private bool _isLoading;
        /// <summary>
        /// Keyed by borehole name; each entry is built once from that borehole's boxes, ordered by
        /// BoxStart, and shared by every file on that borehole.
        /// </summary>
        private Dictionary<string, List<FileUploadBox>> _boreholeNameDictionary = new Dictionary<string, List<FileUploadBox>>();

        private LoaderViewModel _loader;
        /// <summary>
        /// Supplied from outside; when it returns true, CanActivate refuses to open this step.
        /// </summary>
        private Func<bool> _previousHasValidationError;

        public Func<bool> PreviousHasValidationError
        {
            get => _previousHasValidationError;
            set
            {
                if (Equals(_previousHasValidationError, value)) return;
                _previousHasValidationError = value;
                RaisePropertyChanged(() => PreviousHasValidationError);
            }
        }
        
        /// <summary>
        /// Uses the same filter as RefreshErrors but reads Context.Files rather than Files.
        /// </summary>
        public bool HasValidationErrors => Context.Files.Any(x => !x.IsMarkedForRemoval && x.Error != null);
        /// <summary>
        /// Raised by both navigation commands with the file that has just become current.
        /// </summary>
        public event Action<FileToUpload> RequestScrollToError;

        // ---- Navigation items ---
        private List<FileToUpload> _activeErrors = new List<FileToUpload>();
        /// <summary>
        /// Position in _activeErrors; RefreshErrors clamps it whenever the list shrinks.
        /// </summary>
        private int _currentErrorIndex;

        public bool HasErrors => _activeErrors.Count > 0;
        public bool HasNoErrors => _activeErrors.Count == 0;

        /// <summary>
        /// With index 0 and three errors this gives "Error 1 of 3"; with no errors it is empty.
        /// </summary>
        public string ErrorCountText => _activeErrors.Count > 0
            ? $"Error {_currentErrorIndex + 1} of {_activeErrors.Count}"
            : string.Empty;

        public string CurrentErrorMessage => _activeErrors.Count > 0
            ? _activeErrors[_currentErrorIndex].Error
            : string.Empty;

        /// <summary>
        /// A new command is built on each get. Stepping forward wraps around: with three errors,
        /// index 2 moves to 0.
        /// </summary>
        public ICommand NavigateToNextErrorCommand => new MvxCommand(() =>
        {
            if (_activeErrors.Count == 0) return;
            _currentErrorIndex = (_currentErrorIndex + 1) % _activeErrors.Count;
            RaiseErrorNavigationChanged();
            RequestScrollToError?.Invoke(_activeErrors[_currentErrorIndex]);
        });

        public ICommand NavigateToPreviousErrorCommand => new MvxCommand(() =>
        {
            if (_activeErrors.Count == 0) return;
            // Adding Count before the modulo keeps the result non-negative: index 0 with three
            // errors gives (0 - 1 + 3) % 3 = 2.
            _currentErrorIndex = (_currentErrorIndex - 1 + _activeErrors.Count) % _activeErrors.Count;
            RaiseErrorNavigationChanged();
            RequestScrollToError?.Invoke(_activeErrors[_currentErrorIndex]);
        });

        /// <summary>
        /// Rebuilds the active errors list after UpdateErrors() runs.
        /// </summary>
        public void RefreshErrors()
        {
            // Files marked for removal are left out even if they still carry an old Error.
            _activeErrors = Files
                .Where(x => !x.IsMarkedForRemoval && x.Error != null)
                .ToList();

            // Clamp index so it doesn't go out of range
            if (_currentErrorIndex >= _activeErrors.Count)
                _currentErrorIndex = Math.Max(0, _activeErrors.Count - 1);

            // Example: the index was 4 and only two errors remain, so it becomes 1; with no errors
            // it becomes 0.
            RaiseErrorNavigationChanged();
        }

        private void RaiseErrorNavigationChanged()
        {
            RaisePropertyChanged(() => HasErrors);
            RaisePropertyChanged(() => HasNoErrors);
            RaisePropertyChanged(() => ErrorCountText);
            RaisePropertyChanged(() => CurrentErrorMessage);
        }

        private void OnFilesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (FileToUpload file in e.NewItems)
                {
                    // Removing before adding keeps a file that is added again from getting a
                    // second subscription.
                    file.PropertyChanged -= OnFilePropertyChanged;
                    file.PropertyChanged += OnFilePropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (FileToUpload file in e.OldItems)
                {
                    file.PropertyChanged -= OnFilePropertyChanged;
                }
            }

            // Runs on every change, so refilling Files one item at a time rebuilds the error list
            // once per item.
            RefreshErrors();
        }

        private void OnFilePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Error is not in this list, so UpdateErrors setting Error on a file does not trigger
            // another run of itself.
            if (e.PropertyName == nameof(FileToUpload.IsMarkedForRemoval) ||
                e.PropertyName == nameof(FileToUpload.StartDepth) ||
                e.PropertyName == nameof(FileToUpload.EndDepth))
            {
                UpdateErrors();
            }
        }

        private bool _sortByDepthAccending = true;

        public bool SortByDepthAccending
        {
            get => _sortByDepthAccending;
            private set
            {
                if (_sortByDepthAccending == value) return;
                _sortByDepthAccending = value;
                RaisePropertyChanged(() => SortByDepthToggleCommand);
                RaisePropertyChanged(() => SortByDepthAccending);
            }
        }

        /// <summary>
        /// The flag is flipped first and the list is sorted by the new direction, with a missing
        /// StartDepth counted as 0. Files marked for removal go to the end in their current order.
        /// Clearing and re-adding keeps the same collection instance, so its CollectionChanged
        /// subscription stays in place.
        /// </summary>
        public ICommand SortByDepthToggleCommand => new MvxCommand(() =>
        {
            SortByDepthAccending = !SortByDepthAccending;
            IOrderedEnumerable<FileToUpload> sortableList;
            if (SortByDepthAccending == false)
                sortableList = Files.Where(x => !x.IsMarkedForRemoval).OrderByDescending(x => x.StartDepth ?? 0);
            else
                sortableList = Files.Where(x => !x.IsMarkedForRemoval).OrderBy(x => x.StartDepth ?? 0);

            var nonSortableList = Files.Where(x => x.IsMarkedForRemoval).ToList();
            var result = sortableList.Concat(nonSortableList).ToList();

            Files.Clear();
            foreach (var file in result)
            {
                Files.Add(file);
            }
        });

        /// <summary>
        /// Hooks CollectionChanged on the initial Files collection.
        /// </summary>
        public BoxSelection_PhotoUploadsWizardViewModel(IStore<AppState> store, IImageFileHandler fileHandler) : base(store)
        {
            Loader = new LoaderViewModel(null);
            _fileHandler = fileHandler;
            Files.CollectionChanged += OnFilesCollectionChanged;
        }

        /// <summary>
        /// Refuses if the earlier step reports an error. Otherwise it needs at least one file, a
        /// borehole name on every file, a project id and a file type, so an empty file list always
        /// returns false.
        /// </summary>
        public override bool CanActivate(PhotoUploadsWizardContext result)
        {
            if (PreviousHasValidationError != null && PreviousHasValidationError() == true)
                return false;

            if (
                result.Files.Count > 0
                && result.Files.All(x => x.Borehole?.BoreholeName != null)
                && !string.IsNullOrEmpty(result.ProjectId)
                && result.FileType != null
                )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the image handling operations on a background thread so the UI remains smooth
        /// </summary>
        private async Task SubmitJobForLoadingFiles(PhotoUploadsWizardContext result)
        {
            // Files are handled in the order the current sort flag sets. Files not found on disk
            // are left out of the result and therefore drop out of Files.
            var imageProcessed = await Task.Run(() =>
            {
                var imageFiles = new List<FileToUpload>();

                foreach (var fileToUpload in SortByDepthAccending
                    ? result.Files.OrderBy(x => x.StartDepth ?? 0).ToList()
                    : result.Files.OrderByDescending(x => x.StartDepth ?? 0).ToList())
                {
                    if (_fileHandler.Exists(fileToUpload.FilePath))
                    {
                        var fileSize = _fileHandler.GetSize(fileToUpload.FilePath);
                        fileToUpload.FileSize = fileSize;

                        // 20971520 bytes is 20 × 1024 × 1024, the limit named in the message.
                        if (fileSize > 20971520L)
                        {
                            fileToUpload.Error = "The file is larger than 20mb and cannot be uploaded.";
                        }

                        // Dimensions are read only when one of them is still 0, so values already
                        // known are kept.
                        if (fileToUpload.Width == 0 || fileToUpload.Height == 0)
                        {
                            var dimensions = _fileHandler.GetDimensionsFaster(fileToUpload.FilePath);
                            fileToUpload.Width = dimensions.Item1;
                            fileToUpload.Height = dimensions.Item2;
                        }

                        imageFiles.Add(fileToUpload);
                    }
                }

                return imageFiles;

            });

            // Each Add raises CollectionChanged, which subscribes the file and rebuilds the error
            // list; UpdateErrors then runs once over the full set.
            Files.Clear();

            foreach (var image in imageProcessed)
            {
                Files.Add(image);
            }

            UpdateErrors();
        }

        public override void Input(PhotoUploadsWizardContext result)
        {
            base.Input(result);

            // While a load is running, a further Input updates the context but does not start a
            // second load.
            if (Loader.IsLoading == false)
            {
                Loader.Load(() => SubmitJobForLoadingFiles(result));
            }
        }

        public override int Index => 3;

        public override void BeforeNavigateAway()
        {
            base.BeforeNavigateAway();
            // Runs validation again before leaving, so the error state matches the latest edits.
            UpdateErrors();
        }

        private void UpdateErrors()
        {
            // Files are grouped by borehole name and each group is sorted by StartDepth. A missing
            // start counts as -1, so those files come first.
            var boreholes = Context.Files.Where(x => !x.IsMarkedForRemoval).GroupBy(x => x.Borehole.BoreholeName).ToList();

            foreach (var borehole in boreholes)
            {
                FileToUpload previous = null;
                foreach (var box in borehole.OrderBy(x => x.StartDepth ?? -1).ToList())
                {
                    // Clears any earlier error on each pass, except the file-size error set
                    // during loading.
                    box.Error = box.FileSize > 20971520L ? "The file is larger than 20mb and cannot be uploaded." : null;
                    // A missing depth or a reversed range replaces the size error, so each box
                    // shows one message.
                    if (box.StartDepth == null || box.EndDepth == null)
                    {
                        box.Error = "Please enter a start and end depth.";
                    }
                    else if (box.EndDepth <= box.StartDepth)
                    {
                        box.Error = "End depth should be after the start depth";
                    }

                    // Overlap is checked only when both neighbours passed their own checks.
                    // Example: the previous box is 10–12, so a start of 11.5 is flagged, while a
                    // start of 12 passes because touching ranges are allowed.
                    if (previous != null && previous.Error == null && box.Error == null)
                    {
                        if(box.StartDepth < previous.EndDepth)
                        {
                            box.Error = "Depth is overlapping with the previous tray";
                        }
                    }

                    // Set even when this box has an error, so the next box is not compared with an
                    // earlier valid one.
                    previous = box;
                }
            }

            RefreshErrors();
        }

        protected override void Update(AppState state)
        {
            // Returns early until a project id exists, after initialization is done, or while the
            // project is not yet in state.
            if (string.IsNullOrWhiteSpace(Context.ProjectId)) return;

            if (_initialized)
                return;

            var project = AppStateSelectors.GetProject(state, Context.ProjectId);

            if (project == null)
                return;

            if (_boreholesIdentified == false)
            {
                foreach (var file in Context.Files)
                {
                    bool loadExistingBoreholeData = false;
                    // A known id copies the project's name for that borehole. Otherwise a
                    // case-insensitive name match fills in the id and the exact stored name.
                    if(file.Borehole?.BoreholeId != null && project.Boreholes.ContainsKey(file.Borehole.BoreholeId))
                    {
                        var borehole = project.Boreholes[file.Borehole.BoreholeId];
                        file.Borehole.BoreholeName = borehole.Name;
                        loadExistingBoreholeData = borehole.Boxes == null || borehole.HasData == false;
                    }
                    else if(file.Borehole?.BoreholeName != null)
                    {
                        var borehole = project.Boreholes.Values.FirstOrDefault(x => x.Name.Equals(file.Borehole.BoreholeName, StringComparison.OrdinalIgnoreCase));
                        if(borehole != null)
                        {
                            file.Borehole.BoreholeId = borehole._id;
                            file.Borehole.BoreholeName = borehole.Name;
                            loadExistingBoreholeData = borehole.Boxes == null || borehole.HasData == false;
                        }
                    }
                    
                    if(loadExistingBoreholeData == true)
                    {
                        IsLoading = true;
                        // Details are requested only when the borehole has no boxes or no data.
                        // _boreholesIdentified keeps this loop, and so these dispatches, from
                        // running on a second update.
                        Dispatch(ActionsCreator.LoadBoreholeDetails(Context.ProjectId, file.Borehole.BoreholeId, null));
                    }
                    if (file.Borehole.BoreholeId != null)
                    {
                        _boreholeIds.Add(file.Borehole.BoreholeId);
                    }
                }
                _boreholesIdentified = true;
            }

            // Any borehole still without data ends this pass with _initialized left false, so a
            // later state update tries again.
            foreach (var id in _boreholeIds)
            {
                var borehole = project.Boreholes[id];
                if (borehole.HasData)
                {
                    if (!_boreholeNameDictionary.ContainsKey(borehole.Name))
                    {
                        var boxNameList = new List<FileUploadBox>();
                        foreach (var box in borehole.Boxes.Values.OrderBy(x => x.BoxStart))
                        {
                            boxNameList.Add(new FileUploadBox
                            {
                                BoxId = box._id,
                                BoxName = box.Name,
                                StartDepth = (double)(box.BoxStart != null ? box.BoxStart : 0),
                                EndDepth = (double)(box.BoxEnd != null ? box.BoxEnd : 0)
                            });
                        }
                        _boreholeNameDictionary.Add(borehole.Name, boxNameList);
                    }
                }
                else
                {
                    return;
                }
            }

            IsLoading = false;

            // Set only after every borehole has data, so the box lists below are attached exactly
            // once.
            _initialized = true;

            foreach (var file in Context.Files)
            {
                if (_boreholeNameDictionary.ContainsKey(file.Borehole.BoreholeName))
                {
                    var boxes = _boreholeNameDictionary[file.Borehole.BoreholeName];
                    file.BoreholeBoxes = boxes;

                    // Setting BoxName to another value and then back gives two changes, so
                    // whatever FileToUpload does when BoxName changes also runs for a name that
                    // stays the same.
                    var temp = file.BoxName;
                    file.BoxName = "x";
                    file.BoxName = temp;
                }
                else
                {
                    // A file whose borehole has no loaded box list gets an empty list rather than
                    // null.
                    file.BoreholeBoxes = new List<FileUploadBox>();
                }
            }
        }

        /// <summary>
        /// A set, so several files on the same borehole add its id only once.
        /// </summary>
        private HashSet<string> _boreholeIds = new HashSet<string>();
        private bool _initialized;
        private bool _boreholesIdentified;
    }
}
