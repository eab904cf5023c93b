
/*
 * A wizard step view model where the user picks a crop type, a capture mode, a tray layout and a
 * core start position for a batch of dropped photos, and those choices are written into the shared
 * wizard context. The constructor builds fixed option lists. The crop and capture setters resolve
 * a single file type by matching both values against AvailableFileTypes, and a low-res image mode
 * is promoted to its hi-res twin once the batch is judged hi-res. Input records the first dropped
 * file and, once only, starts a background pass that reads each file's dimensions and EXIF
 * rotation, votes on orientation, and rebuilds the layout list with the detected layout first.
 * Update fills in project details from the store, and BeforeNavigateAway copies the selections
 * into Context or sets a validation error when no file type resolved.
 */
namespace Mitatix.App.Common.Components.PhotoUploads.PhotoUploadsWizard
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using Mitatix.App.Common.Redux;
    using Mitatix.App.Common.UserControls;
    using Mitatix.App.Common.ViewModels;

    using MvvmCross.Core.Navigation;

    using System.Linq;
    using System.Threading.Tasks;

    using IXTADOR.Shared.Services.Files;
    using IXTADOR.Shared.Services.Files.DataTransferObjects;

    using MvvmCross.Platform.Core;

    /// <summary>
    /// Wizard step with Index 1 and label "Image Type" that reads and writes
    /// PhotoUploadsWizardContext through the base Context; the selection setters cascade into each
    /// other, so changing one value can raise several property notifications.
    /// </summary>
    public class LandingPage_PhotoUploadsWizardViewModel : Step<AppState, PhotoUploadsWizardContext>
    {
        /// <summary>
        /// Used only inside the background analysis pass, to check that a file exists and to read
        /// its dimensions and EXIF rotation.
        /// </summary>
        private readonly IImageFileHandler _fileHandler;

        /// <summary>
        /// Lookup table for RefreshSelectedFileType; each entry pairs one crop type with one
        /// capture mode, and that pair selects the file type id sent on.
        /// </summary>
        public ObservableCollection<SelectableFileType> AvailableFileTypes { get; set; } = new ObservableCollection<SelectableFileType>();

        public ObservableCollection<SelectableCropType> AvailableCropTypes { get; set; } = new ObservableCollection<SelectableCropType>();

        /// <summary>
        /// Offers Dry, Wet, UV and the five low-res image modes; the hi-res modes appear only in
        /// AvailableFileTypes and are reached through ChangeCaptureModeToHiRes.
        /// </summary>
        public ObservableCollection<SelectableCaptureMode> AvailableCaptureModes { get; set; } = new ObservableCollection<SelectableCaptureMode>();

        /// <summary>
        /// Null until detection completes, and also null when no file yielded dimensions;
        /// RefreshLayoutWarning compares the manual layout choice against it.
        /// </summary>
        private TrayOrientationEnum? _autoDetectedLayout;
        /// <summary>
        /// Set by the detection pass and read by ChangeCaptureModeToHiRes the next time
        /// RefreshSelectedFileType runs.
        /// </summary>
        private bool _isHiRes;
        /// <summary>
        /// Average width × height at or above this marks the batch as hi-res; for example 2000×1500
        /// = 3,000,000 just meets it. Lowered to 200000 when the first file is a png.
        /// </summary>
        private long HighResPixelThreshold = 3000000;

        /// <summary>
        /// Shows progress during the analysis pass; its IsLoading flag stops DetectLayoutFromFiles
        /// from starting a second run while one is in progress.
        /// </summary>
        public LoaderViewModel Loader
        {
            get => _loader;
            set
            {
                if (Equals(_loader, value))
                {
                    return;
                }

                _loader = value;
                this.RaisePropertyChanged(() => this.Loader);
            }
        }

        /// <summary>
        /// Refreshed whenever the file type, layout or core start position changes, so it always
        /// reflects the current combination.
        /// </summary>
        public TagDisplayModel TagDisplay { get; } = new TagDisplayModel();
        private LoaderViewModel _loader;

        /// <summary>
        /// Setting the same value is a no-op; any real change re-derives SelectedFileType, because
        /// the file type depends on both crop type and capture mode.
        /// </summary>
        public SelectableCropType SelectedCropType
        {
            get => this._selectedCropType;
            set
            {
                if (Equals(this._selectedCropType, value))
                {
                    return;
                }

                this._selectedCropType = value;
                this.RaisePropertyChanged(() => this.SelectedCropType);
                // Runs after the field is stored, because RefreshSelectedFileType reads the fields
                // rather than the argument.
                this.RefreshSelectedFileType();
            }
        }

        private SelectableCropType _selectedCropType;

        /// <summary>
        /// Same pattern as SelectedCropType: a change re-derives SelectedFileType from the crop
        /// type and capture mode pair.
        /// </summary>
        public SelectableCaptureMode SelectedCaptureMode
        {
            get => this._selectedCaptureMode;
            set
            {
                if (Equals(this._selectedCaptureMode, value))
                {
                    return;
                }

                this._selectedCaptureMode = value;
                this.RaisePropertyChanged(() => this.SelectedCaptureMode);
                this.RefreshSelectedFileType();
            }
        }

        private SelectableCaptureMode _selectedCaptureMode;

        /// <summary>
        /// Private setter: the value is only ever derived, by RefreshSelectedFileType, from the
        /// crop type and capture mode.
        /// </summary>
        public SelectableFileType SelectedFileType
        {
            get => this._selectedFileType;
            private set
            {
                if (Equals(this._selectedFileType, value))
                {
                    return;
                }

                this._selectedFileType = value;
                // IsUncroppedFileType is computed from the selected file type's display text, so
                // it has to be re-notified here.
                this.RaisePropertyChanged(() => this.IsUncroppedFileType);
                this.RaisePropertyChanged(() => this.SelectedFileType);
                // Passes the last position chosen through SelectCoreStartPosition, which is
                // TopRight until the user picks another corner.
                this.TagDisplay.Refresh(this._selectedFileType, this._selectedCoreStartPosition);
            }
        }

        private SelectableFileType _selectedFileType;

        /// <summary>
        /// Maps LowResImage1–5 to HiResImage1–5 only when _isHiRes is set; any other mode, or any
        /// mode when not hi-res, comes back unchanged. For example, LowResImage3 with _isHiRes true
        /// becomes HiResImage3, which matches the "Image 3 (Hi Res)" entry.
        /// </summary>
        private CaptureModeEnum ChangeCaptureModeToHiRes(CaptureModeEnum captureMode)
        {
            var newCaptureMode = captureMode;

            if (_isHiRes)
            {
                switch (captureMode)
                {
                    case CaptureModeEnum.LowResImage1:
                        newCaptureMode = CaptureModeEnum.HiResImage1;
                        break;
                    case CaptureModeEnum.LowResImage2:
                        newCaptureMode = CaptureModeEnum.HiResImage2;
                        break;
                    case CaptureModeEnum.LowResImage3:
                        newCaptureMode = CaptureModeEnum.HiResImage3;
                        break;
                    case CaptureModeEnum.LowResImage4:
                        newCaptureMode = CaptureModeEnum.HiResImage4;
                        break;
                    case CaptureModeEnum.LowResImage5:
                        newCaptureMode = CaptureModeEnum.HiResImage5;
                        break;
                    // Dry, Wet, UV and hi-res modes pass through untouched.
                    default:
                        newCaptureMode = captureMode;
                        break;
                }
            }

            return newCaptureMode;
        }

        /// <summary>
        /// Needs both selections; with either one missing, the file type is cleared so
        /// BeforeNavigateAway reports the missing choice.
        /// </summary>
        private void RefreshSelectedFileType()
        {
            if (this._selectedCropType == null || this._selectedCaptureMode == null)
            {
                this.SelectedFileType = null;
                return;
            }

            var considerHiResCaptureMode = ChangeCaptureModeToHiRes(this._selectedCaptureMode.CaptureMode);

            // FirstOrDefault yields null when no entry pairs the two values; for example,
            // Uncropped with LowResImage1 finds nothing because every numbered image entry is
            // Cropped, so SelectedFileType becomes null.
            this.SelectedFileType = this.AvailableFileTypes.FirstOrDefault(
                f => f.CropType == this._selectedCropType.CropType && f.CaptureMode == considerHiResCaptureMode);
        }

        /// <summary>
        /// True when the selected file type's display text contains "Uncropped" in any case;
        /// "Uncropped Image (Dry)" gives true and "Image 1 (Low Res)" gives false.
        /// </summary>
        public bool IsUncroppedFileType
        {
            get
            {
                var selectedFile = this._selectedFileType;
                // A null DisplayText makes the lifted comparison null >= 0, which evaluates to
                // false, so the property returns false instead of throwing.
                return selectedFile != null &&
                       selectedFile.DisplayText?.IndexOf("Uncropped", System.StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>
        /// Set or cleared by BeforeNavigateAway; HasValidationErrors depends on it, so it is
        /// notified alongside.
        /// </summary>
        public string FileTypeValidationError
        {
            get => this._fileTypeValidationError;
            private set
            {
                // string.Equals is an ordinal comparison and treats two nulls as equal, so
                // clearing an already-empty error raises nothing.
                if (string.Equals(this._fileTypeValidationError, value))
                {
                    return;
                }
                this._fileTypeValidationError = value;
                this.RaisePropertyChanged(() => this.HasValidationErrors);
                this.RaisePropertyChanged(() => this.FileTypeValidationError);
            }
        }

        private string _fileTypeValidationError;

        /// <summary>
        /// Filled once by Update when the project is first found in the store.
        /// </summary>
        public string ProjectName
        {
            get => this._projectName;
            set
            {
                if (string.Equals(this._projectName, value))
                {
                    return;
                }

                this._projectName = value;
                this.RaisePropertyChanged(() => this.ProjectName);
            }
        }

        private string _projectName;

        /// <summary>
        /// Set by Update once the project is found; there is no public setter.
        /// </summary>
        public string ProjectTrayTypeWarning
        {
            get => _projectTrayTypeWarning;
            private set
            {
                if (string.Equals(_projectTrayTypeWarning, value))
                {
                    return;
                }

                _projectTrayTypeWarning = value;
                RaisePropertyChanged(() => this.ProjectTrayTypeWarning);
            }
        }

        private string _projectTrayTypeWarning;

        /// <summary>
        /// Holds "Core Trays" or "Chip Trays" according to the project's tray type; for any other
        /// tray type it stays null.
        /// </summary>
        public string ProjectTypeString
        {
            get => _projectTypeString;
            set
            {
                if (string.Equals(_projectTypeString, value))
                {
                    return;
                }
                _projectTypeString = value;
                RaisePropertyChanged(() => this.ProjectTypeString);
            }
        }

        private string _projectTypeString;

        /// <summary>
        /// Holds two placeholder entries from the constructor until detection finishes, when
        /// RebuildAvailableLayouts replaces them with new objects.
        /// </summary>
        public ObservableCollection<SelectableLayout> AvailableLayouts { get; set; } = new ObservableCollection<SelectableLayout>();

        /// <summary>
        /// Layout changes drive the example rotation, the tag display, the layout warning and both
        /// derived rotation angles.
        /// </summary>
        public SelectableLayout SelectedLayout
        {
            get => this._selectedLayout;
            set
            {
                if (Equals(this._selectedLayout, value))
                {
                    return;
                }
                this._selectedLayout = value;
                this.RaisePropertyChanged(() => this.UploadRotationAngle);
                this.RaisePropertyChanged(() => this.SelectedLayout);
                // Horizontal rotates the example image by -90 degrees; Vertical, or no selection
                // at all, gives 0.
                this.ExampleRotationAngle = value?.Layout == TrayOrientationEnum.Horizontal ? -90 : 0;
                this.TagDisplay.Refresh(this._selectedFileType, this._selectedCoreStartPosition);
                // The warning depends on whether the chosen entry is the auto-detected one, so it
                // is recomputed on every change.
                this.RefreshLayoutWarning();
                RaisePropertyChanged(() => UploadRotationAngle);
                RaisePropertyChanged(() => PreviewOverlayRotationAngle);
            }
        }

        private SelectableLayout _selectedLayout;

        /// <summary>
        /// Changed only through SelectedLayout; PreviewOverlayRotationAngle subtracts it, so that
        /// angle is re-notified too.
        /// </summary>
        public double ExampleRotationAngle
        {
            get => this._exampleRotationAngle;
            private set
            {
                if (this._exampleRotationAngle == value)
                {
                    return;
                }
                this._exampleRotationAngle = value;
                this.RaisePropertyChanged(() => this.PreviewOverlayRotationAngle);
                this.RaisePropertyChanged(() => this.ExampleRotationAngle);
                
            }
        }

        private double _exampleRotationAngle;

        /// <summary>
        /// The preview itself is never rotated; only the overlay angle varies.
        /// </summary>
        public double PreviewRotationAngle => 0;

        /// <summary>
        /// Holds the EXIF rotation of the first file that the analysis pass could read, and feeds
        /// both the overlay angle and the upload angle.
        /// </summary>
        public double ExifRotationAngle
        {
            get => this._exifRotationAngle;
            private set
            {
                if (this._exifRotationAngle == value)
                {
                    return;
                }

                this._exifRotationAngle = value;
                this.RaisePropertyChanged(() => this.PreviewOverlayRotationAngle);
                this.RaisePropertyChanged(() => this.UploadRotationAngle);
                this.RaisePropertyChanged(() => this.ExifRotationAngle);
            }
        }

        private double _exifRotationAngle;

        /// <summary>
        /// For example, EXIF 90 with a Horizontal layout (example angle -90) gives 90 - (-90) =
        /// 180, and with Vertical it gives 90.
        /// </summary>
        public double PreviewOverlayRotationAngle => ExifRotationAngle - ExampleRotationAngle;

        /// <summary>
        /// Derived from the layout (Vertical when none is selected), the raw core start position
        /// and the EXIF angle cast to int; every setter that touches one of these inputs
        /// re-notifies this property.
        /// </summary>
        public double UploadRotationAngle => PhotoUploadRotation.GetRotateDegrees(this._selectedLayout?.Layout ?? TrayOrientationEnum.Vertical, this._coreStartPosition, (int)this.ExifRotationAngle);

        /// <summary>
        /// Only ever cleared, by BeforeNavigateAway; it still counts toward HasValidationErrors.
        /// </summary>
        public string LayoutValidationError
        {
            get => this._layoutValidationError;
            private set
            {
                if (string.Equals(this._layoutValidationError, value))
                {
                    return;
                }
                this._layoutValidationError = value;
                this.RaisePropertyChanged(() => this.HasValidationErrors);
                this.RaisePropertyChanged(() => this.LayoutValidationError);
            }
        }
        private string _layoutValidationError;

        /// <summary>
        /// Non-blocking message computed by RefreshLayoutWarning; it does not feed
        /// HasValidationErrors.
        /// </summary>
        public string LayoutWarning
        {
            get => this._layoutWarning;
            private set
            {
                if (string.Equals(this._layoutWarning, value))
                {
                    return;
                }
                this._layoutWarning = value;
                this.RaisePropertyChanged(() => this.LayoutWarning);
            }
        }

        private string _layoutWarning;

        /// <summary>
        /// This enum is the value used for the upload rotation, the Is*Selected flags and
        /// Context.CoreStartPosition; the default is TopRight.
        /// </summary>
        private CoreStartPositionEnum _coreStartPosition = CoreStartPositionEnum.TopRight;

        /// <summary>
        /// Wrapper handed to TagDisplay.Refresh from the file type and layout setters; the
        /// constructor sets it to TopRight to match the enum default.
        /// </summary>
        private SelectableCoreStartPosition _selectedCoreStartPosition;

        /// <summary>
        /// One flag per corner button; since they all compare the same field, at most one of them
        /// is true at a time.
        /// </summary>
        public bool IsTopLeftSelected => _coreStartPosition == CoreStartPositionEnum.TopLeft;
        public bool IsTopRightSelected => _coreStartPosition == CoreStartPositionEnum.TopRight;
        public bool IsBottomLeftSelected => _coreStartPosition == CoreStartPositionEnum.BottomLeft;
        public bool IsBottomRightSelected => _coreStartPosition == CoreStartPositionEnum.BottomRight;

        /// <summary>
        /// Has no equality check, so re-selecting the current corner still notifies the bindings
        /// and refreshes the tag display.
        /// </summary>
        public void SelectCoreStartPosition(CoreStartPositionEnum position)
        {
            _coreStartPosition = position;
            RaisePropertyChanged(() => IsTopLeftSelected);
            RaisePropertyChanged(() => IsTopRightSelected);
            RaisePropertyChanged(() => IsBottomLeftSelected);
            RaisePropertyChanged(() => IsBottomRightSelected);
            RaisePropertyChanged(() => UploadRotationAngle);

            var newSelection = new SelectableCoreStartPosition
            {
                Position = position,
            };
            // The tag display gets the new wrapper before it is stored; storing it afterwards
            // means later refreshes from the other setters use this corner.
            TagDisplay.Refresh(_selectedFileType, newSelection);
            _selectedCoreStartPosition = newSelection;
        }

        /// <summary>
        /// The preview tab starts visible, so ShowExampleTab starts false.
        /// </summary>
        private bool _showPreviewTab = true;

        /// <summary>
        /// True only when neither the preview tab nor the upload tab is on, so the example acts as
        /// the fallback view.
        /// </summary>
        public bool ShowExampleTab => !this._showPreviewTab && !this._showUploadTab;

        /// <summary>
        /// Turning the preview tab on switches the upload tab off; turning it off leaves the upload
        /// tab as it was, so if both end up off the example tab appears.
        /// </summary>
        public bool ShowPreviewTab
        {
            get => _showPreviewTab;
            set
            {
                if (_showPreviewTab == value)
                {
                    return;
                }

                _showPreviewTab = value;
                RaisePropertyChanged(() => ShowExampleTab);
                RaisePropertyChanged(() => ShowPreviewTab);
                // Writes the backing field directly, so the upload tab's own setter logic is
                // bypassed and its notification is raised by hand below.
                if (value)
                {
                    this._showUploadTab = false;
                }
                RaisePropertyChanged(() => ShowPreviewTab);
                RaisePropertyChanged(() => ShowUploadTab);
                RaisePropertyChanged(() => ShowExampleTab);
            }
        }

        private bool _showUploadTab = false;

        /// <summary>
        /// Mirror of ShowPreviewTab: turning it on switches the preview tab off, which keeps the
        /// two tabs mutually exclusive.
        /// </summary>
        public bool ShowUploadTab
        {
            get => _showUploadTab;
            set
            {
                if (_showUploadTab == value)
                {
                    return;
                }

                _showUploadTab = value;
                RaisePropertyChanged(() => ShowExampleTab);
                RaisePropertyChanged(() => ShowUploadTab);
                if (value)
                {
                    this._showPreviewTab = false;
                }
                RaisePropertyChanged(() => ShowUploadTab);
                RaisePropertyChanged(() => ShowPreviewTab);
                RaisePropertyChanged(() => ShowExampleTab);
            }
        }

        /// <summary>
        /// Path of the first dropped file, or null when the context has no files; Input updates it
        /// on every call.
        /// </summary>
        public string DroppedImagePath
        {
            get => this._droppedImagePath;
            private set
            {
                if (string.Equals(this._droppedImagePath, value))
                {
                    return;
                }

                this._droppedImagePath = value;
                this.RaisePropertyChanged(() => this.DroppedImagePath);
            }
        }

        private string _droppedImagePath;

        /// <summary>
        /// Lets Update copy project details just once, even though it runs on every state change.
        /// </summary>
        private bool _initialized;

        public override string Label { get; } = "Image Type";
        public override int Index { get; } = 1;

        /// <summary>
        /// True while either validation message is non-null; LayoutWarning does not count.
        /// </summary>
        public bool HasValidationErrors => this.FileTypeValidationError != null || this.LayoutValidationError != null;

        /// <summary>
        /// Finds the first file type with the given capture mode, then the first project alias
        /// whose FileTypeID matches that file type's id, and returns the alias name or else the
        /// default. For LowResImage2, if the project has an alias for the "Image 2 (Low Res)" id,
        /// the button shows the alias instead of "Image 2".
        /// </summary>
        private string CustomisedDisplayText(string defaultTitle, ObservableCollection<SelectableFileType> AvailableFileTypes, CaptureModeEnum capture, IEnumerable<FileTypeAlias> FileTypeAliases)
        {
            var DisplayTextValue = defaultTitle;

            var SelectedProjectFileExists = AvailableFileTypes.Where(x => x.CaptureMode == capture).FirstOrDefault();
            if (SelectedProjectFileExists != null)
            {
                var ProjectNameOnFileExists = FileTypeAliases.Where(x => x.FileTypeID == SelectedProjectFileExists.FileTypeId).FirstOrDefault();
                if (ProjectNameOnFileExists != null)
                    DisplayTextValue = ProjectNameOnFileExists.AliasDisplayName;
            }

            return DisplayTextValue;
        }

        /// <summary>
        /// Requires the current navigation project to already be in the store, since its
        /// FileTypeAliases are read during construction.
        /// </summary>
        public LandingPage_PhotoUploadsWizardViewModel(IStore<AppState> store, IImageFileHandler fileHandler)
            : base(store)
        {
            //loader
            Loader = new LoaderViewModel();
            // Default text, replaced by per-image progress once the analysis pass starts.
            Loader.LoadingMessage = "Analysing images";
            _fileHandler = fileHandler;

            // The project's aliases are needed below for the capture-mode labels.
            var prjId = store.State.NavigationState.ProjectId;
            var project = AppStateSelectors.GetProject(store.State, prjId);
            var fileTypeAliases = project.FileTypeAliases;

            //crop types
            this.AvailableCropTypes.Add(new SelectableCropType { DisplayText = "Cropped", CropType = CropTypeEnum.Cropped, Icon = "Crop" });
            this.AvailableCropTypes.Add(new SelectableCropType { DisplayText = "Uncropped", CropType = CropTypeEnum.Uncropped, Icon = "CropFree" });

            //file types
            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Cropped Image (Wet)", CropType = CropTypeEnum.Cropped, CaptureMode = CaptureModeEnum.Wet, FileTypeId = 2452, ImagePath = "/Mitatix;component/Assets/PhotoUpload/cropped-wet.jpg" });

            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Cropped Image (Dry)", CropType = CropTypeEnum.Cropped, CaptureMode = CaptureModeEnum.Dry, FileTypeId = 2463, ImagePath = "/Mitatix;component/Assets/PhotoUpload/cropped-dry.jpg" });

            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Cropped Image (UV)", CropType = CropTypeEnum.Cropped, CaptureMode = CaptureModeEnum.UV, FileTypeId = 2536, ImagePath = "/Mitatix;component/Assets/PhotoUpload/cropped-uv.jpg" });

            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Uncropped Image (Wet)", CropType = CropTypeEnum.Uncropped, CaptureMode = CaptureModeEnum.Wet, FileTypeId = 2528, ImagePath = "/Mitatix;component/Assets/PhotoUpload/uncropped-wet.png" });

            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Uncropped Image (Dry)", CropType = CropTypeEnum.Uncropped, CaptureMode = CaptureModeEnum.Dry, FileTypeId = 2530, ImagePath = "/Mitatix;component/Assets/PhotoUpload/uncropped-dry.png" });

            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Uncropped Image (UV)", CropType = CropTypeEnum.Uncropped, CaptureMode = CaptureModeEnum.UV, FileTypeId = 2534, ImagePath = "/Mitatix;component/Assets/PhotoUpload/uncropped-uv.png" });

            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Image 1 (Low Res)", CropType = CropTypeEnum.Cropped, CaptureMode = CaptureModeEnum.LowResImage1, FileTypeId = 2538, ImagePath = "/Mitatix;component/Assets/PhotoUpload/cropped-dry.jpg" });

            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Image 2 (Low Res)", CropType = CropTypeEnum.Cropped, CaptureMode = CaptureModeEnum.LowResImage2, FileTypeId = 2539, ImagePath = "/Mitatix;component/Assets/PhotoUpload/cropped-dry.jpg" });

            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Image 3 (Low Res)", CropType = CropTypeEnum.Cropped, CaptureMode = CaptureModeEnum.LowResImage3, FileTypeId = 2540, ImagePath = "/Mitatix;component/Assets/PhotoUpload/cropped-dry.jpg" });

            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Image 4 (Low Res)", CropType = CropTypeEnum.Cropped, CaptureMode = CaptureModeEnum.LowResImage4, FileTypeId = 2541, ImagePath = "/Mitatix;component/Assets/PhotoUpload/cropped-dry.jpg" });

            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Image 5 (Low Res)", CropType = CropTypeEnum.Cropped, CaptureMode = CaptureModeEnum.LowResImage5, FileTypeId = 2542, ImagePath = "/Mitatix;component/Assets/PhotoUpload/cropped-dry.jpg" });

            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Image 1 (Hi Res)", CropType = CropTypeEnum.Cropped, CaptureMode = CaptureModeEnum.HiResImage1, FileTypeId = 2543, ImagePath = "/Mitatix;component/Assets/PhotoUpload/cropped-dry.jpg" });

            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Image 2 (Hi Res)", CropType = CropTypeEnum.Cropped, CaptureMode = CaptureModeEnum.HiResImage2, FileTypeId = 2544, ImagePath = "/Mitatix;component/Assets/PhotoUpload/cropped-dry.jpg" });

            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Image 3 (Hi Res)", CropType = CropTypeEnum.Cropped, CaptureMode = CaptureModeEnum.HiResImage3, FileTypeId = 2545, ImagePath = "/Mitatix;component/Assets/PhotoUpload/cropped-dry.jpg" });

            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Image 4 (Hi Res)", CropType = CropTypeEnum.Cropped, CaptureMode = CaptureModeEnum.HiResImage4, FileTypeId = 2546, ImagePath = "/Mitatix;component/Assets/PhotoUpload/cropped-dry.jpg" });

            this.AvailableFileTypes.Add(new SelectableFileType { DisplayText = "Image 5 (Hi Res)", CropType = CropTypeEnum.Cropped, CaptureMode = CaptureModeEnum.HiResImage5, FileTypeId = 2547, ImagePath = "/Mitatix;component/Assets/PhotoUpload/cropped-dry.jpg" });

            // The capture modes are added after every file type, because CustomisedDisplayText
            // searches AvailableFileTypes for each mode's entry.
            this.AvailableCaptureModes.Add(new SelectableCaptureMode { DisplayText = "Dry", CaptureMode = CaptureModeEnum.Dry, Icon = "WhiteBalanceSunny" });
            this.AvailableCaptureModes.Add(new SelectableCaptureMode { DisplayText = "Wet", CaptureMode = CaptureModeEnum.Wet, Icon = "Water" });
            this.AvailableCaptureModes.Add(new SelectableCaptureMode { DisplayText = "UV", CaptureMode = CaptureModeEnum.UV, Icon = "Flash" });
            // Numbered image modes take the project's alias name for the matching low-res file
            // type when one exists.
            this.AvailableCaptureModes.Add(new SelectableCaptureMode { DisplayText = CustomisedDisplayText("Image 1", this.AvailableFileTypes, CaptureModeEnum.LowResImage1, fileTypeAliases), CaptureMode = CaptureModeEnum.LowResImage1, Icon = "Image" });
            this.AvailableCaptureModes.Add(new SelectableCaptureMode { DisplayText = CustomisedDisplayText("Image 2", this.AvailableFileTypes, CaptureModeEnum.LowResImage2, fileTypeAliases), CaptureMode = CaptureModeEnum.LowResImage2, Icon = "Image" });
            this.AvailableCaptureModes.Add(new SelectableCaptureMode { DisplayText = CustomisedDisplayText("Image 3", this.AvailableFileTypes, CaptureModeEnum.LowResImage3, fileTypeAliases), CaptureMode = CaptureModeEnum.LowResImage3, Icon = "Image" });
            this.AvailableCaptureModes.Add(new SelectableCaptureMode { DisplayText = CustomisedDisplayText("Image 4", this.AvailableFileTypes, CaptureModeEnum.LowResImage4, fileTypeAliases), CaptureMode = CaptureModeEnum.LowResImage4, Icon = "Image" });
            this.AvailableCaptureModes.Add(new SelectableCaptureMode { DisplayText = CustomisedDisplayText("Image 5", this.AvailableFileTypes, CaptureModeEnum.LowResImage5, fileTypeAliases), CaptureMode = CaptureModeEnum.LowResImage5, Icon = "Image" });

            //layouts
            this.AvailableLayouts.Add(new SelectableLayout { DisplayText = "Vertical", Layout = TrayOrientationEnum.Vertical, Icon = "ViewColumn" });
            this.AvailableLayouts.Add(new SelectableLayout { DisplayText = "Horizontal", Layout = TrayOrientationEnum.Horizontal, Icon = "ViewList" });

            // core start positions
            _selectedCoreStartPosition = new SelectableCoreStartPosition { Position = CoreStartPositionEnum.TopRight };

            // select the defaults
            this.SelectedLayout = this.AvailableLayouts[0];
        }

        /// <inheritdoc />
        public override void Input(PhotoUploadsWizardContext result)
        {
            // Runs every time the step receives the context; the dropped path is refreshed each
            // time, while detection runs only on the first call.
            base.Input(result);

            // A null or empty file list leaves no path to show.
            this.DroppedImagePath = result.Files?.Count > 0 ? result.Files[0].FilePath : null;

            // Prevents re-analysing the same files when the step is entered again.
            if (_orientationInitialized)
            {
                return;
            }

            _orientationInitialized = true;

            // The returned task is not awaited, so Input returns while analysis runs; the layout
            // list, hi-res flag and EXIF angle change when it completes.
            DetectLayoutFromFiles(result);
        }

        private bool _orientationInitialized = false;

        private async Task DetectLayoutFromFiles(PhotoUploadsWizardContext result)
        {
            // Skips the run while another analysis holds the loader.
            if (this.Loader.IsLoading)
            {
                return;
            }

            // Wraps the analysis in the loader so progress is shown, and stores both results
            // before the loader finishes.
            await this.Loader.Load(async () =>
            {
                var pair = await this.SubmitJobForDeterminingImageSizes(result);
                var detected = pair.Item1;
                var isHiRes = pair.Item2;
                this._autoDetectedLayout = detected;
                _isHiRes = isHiRes;
            });

            // Rebuilt after the loader completes; the resulting SelectedLayout assignment also
            // recomputes the warning against the newly stored detection result.
            RebuildAvailableLayouts(_autoDetectedLayout);
        }

        /// <summary>
        /// Returns the most common layout from a set of photos along with whether they are high resolution. 
        /// </summary>
        private async Task<(TrayOrientationEnum?, bool)> SubmitJobForDeterminingImageSizes(PhotoUploadsWizardContext result)
        {
            // With no files there is nothing to measure: the orientation is undetected, the batch
            // is not hi-res and the threshold is left unchanged.
            if (result.Files == null || result.Files.Count == 0)
            {
                return (null, false);
            }
            var portraitCount = 0;
            var landscapeCount = 0;
            var totalWidthAndHeights = 0L;
            var totalFileCount = 0;

            var totalFiles = result.Files.Count;
            var currentCount = 0;
            
            if(result.Files.Count > 0)
            {
                var filePath = result.Files[0].FileExtension;
                // Lowercasing and removing dots makes "PNG" and ".png" both match; with 200000 as
                // the threshold, a 500×400 image (200,000 pixels) counts as hi-res.
                if (filePath.ToLower().Replace(".", "") == "png")
                {
                    HighResPixelThreshold = 200000;
                }
            }

            // File reads run on a worker thread. A missing file, or one whose dimensions cannot be
            // read, is skipped and excluded from every count below; readable entries of
            // result.Files get their Width, Height and ExifRotationDegrees set in place.
            var fileList = await Task.Run(() =>
            {
                var updatedList = new List<FileToUpload>();

                foreach (var file in result.Files)
                {
                    if (_fileHandler.Exists(file.FilePath))
                    {
                        var fileSize = _fileHandler.GetDimensionsFaster(file.FilePath);
                        if (fileSize != null)
                        {
                            file.Width = fileSize.Item1;
                            file.Height = fileSize.Item2;
                            file.ExifRotationDegrees = _fileHandler.GetExifRotationDegrees(file.FilePath);
                            updatedList.Add(file);
                            currentCount++;
                            // The loader message is bound to the UI, so the update is dispatched
                            // to the main thread.
                            MvxSingleton<IMvxMainThreadDispatcher>.Instance.RequestMainThreadAction(() =>
                            {
                                this.Loader.LoadingMessage = $"Analyzing image {currentCount} of {totalFiles}";
                            });
                        }
                    }
                }
                return updatedList;
            });

            // Set exif rotation of the first image
            if (fileList.Count > 0)
            {
                // Uses the first readable file, which may differ from result.Files[0] when that
                // file was skipped.
                ExifRotationAngle = fileList[0].ExifRotationDegrees;
                RaisePropertyChanged(() => this.ExifRotationAngle);
                RaisePropertyChanged(() => this.PreviewOverlayRotationAngle);
            }

            foreach (var file in fileList)
            {
                // treat square images as portrait
                var isPortrait = file.ExifRotationDegrees == 90 || file.ExifRotationDegrees == 270;
                // When isPortrait is true (EXIF 90 or 270) the stored sides are swapped in
                // meaning. For example, 4000×3000 at EXIF 0 gives 3000 < 4000, so it is landscape;
                // 3000×4000 at EXIF 90 gives 3000 < 4000, also landscape; a square image fails
                // both tests and is counted as portrait.
                var height = isPortrait ? file.Height : file.Width;
                if (isPortrait ? file.Width < height : file.Height < height)
                {
                    landscapeCount++;
                }
                else
                {
                    portraitCount++;
                }
                // Widening to long before multiplying keeps the running total of large images from
                // overflowing int.
                totalWidthAndHeights += ((long) file.Width) * ((long) file.Height);
                totalFileCount++;
            }

            // default most common is not detected if there are no portraits or landscapes
            TrayOrientationEnum? mostCommon = null;
            if (landscapeCount > 0 || portraitCount > 0)
            {
                // Horizontal needs a strict majority, so a tie such as 2 and 2 resolves to
                // Vertical.
                mostCommon = landscapeCount > portraitCount 
                    ? TrayOrientationEnum.Horizontal
                    : TrayOrientationEnum.Vertical;
            }

            // For example, 4000×3000 and 2000×1000 average (12,000,000 + 2,000,000) / 2 =
            // 7,000,000, which is hi-res against the 3,000,000 threshold.
            var avgPixelRange = totalFileCount > 0 ? (double) totalWidthAndHeights / totalFileCount : 0;
            var isHiRes = avgPixelRange >= HighResPixelThreshold;
            
            return (mostCommon, isHiRes);
        }

        /// <summary>
        /// Rebuild the list of available layouts based on the detection result.
        /// When orientation is detected, show detected first then opposite.
        /// When not detected, show Vertical then Horizontal.
        /// </summary>
        private void RebuildAvailableLayouts(TrayOrientationEnum? detected)
        {
            // Captured before Clear so that, when nothing was detected, the user's earlier choice
            // can be matched again in the new list.
            var previousSelection = this._selectedLayout;

            this.AvailableLayouts.Clear();

            if (detected.HasValue)
            {
                var detectedText = detected.Value == TrayOrientationEnum.Horizontal
                    ? "Horizontal (Auto Detect)"
                    : "Vertical (Auto Detect)";
                // IsAutoDetected marks this entry so RefreshLayoutWarning stays silent while it is
                // selected.
                this.AvailableLayouts.Add(new SelectableLayout
                {
                    DisplayText = detectedText,
                    Layout = detected.Value,
                    IsAutoDetected = true,
                    Icon = detected.Value == TrayOrientationEnum.Horizontal ? "ViewList" : "ViewColumn",
                });

                // The opposite orientation is offered as the alternative choice
                switch (detected.Value)
                {
                    case TrayOrientationEnum.Vertical:
                        this.AvailableLayouts.Add(new SelectableLayout
                        {
                            DisplayText = "Horizontal",
                            Layout = TrayOrientationEnum.Horizontal,
                            Icon = "ViewList",
                        });
                        break;
                    case TrayOrientationEnum.Horizontal:
                        this.AvailableLayouts.Add(new SelectableLayout
                        {
                            DisplayText = "Vertical",
                            Layout = TrayOrientationEnum.Vertical,
                            Icon = "ViewColumn",
                        });
                        break;
                }

            }
            else
            {
                this.AvailableLayouts.Add(new SelectableLayout
                {
                    DisplayText = "Vertical",
                    Layout = TrayOrientationEnum.Vertical,
                    Icon = "ViewColumn",
                });
                this.AvailableLayouts.Add(new SelectableLayout
                {
                    DisplayText = "Horizontal",
                    Layout = TrayOrientationEnum.Horizontal,
                    Icon = "ViewList",
                });
            }

            // Always reset default selection to the first item after rebuilding
            // when orientation was successfully detected 
            if (detected.HasValue)
            {
                // A successful detection overrides any earlier manual choice.
                this.SelectedLayout = this.AvailableLayouts[0];
                return;
            }

            // Preserve user's manual selection if still valid
            if (previousSelection != null)
            {
                // The entries are new objects, so matching is by Layout value; a previous
                // Horizontal choice selects the new Horizontal entry.
                this.SelectedLayout = this.AvailableLayouts.FirstOrDefault(o => o.Layout == previousSelection.Layout)
                    ?? this.AvailableLayouts[0];
            }
            else
            {
                this.SelectedLayout = this.AvailableLayouts[0];
            }
        }

        private void RefreshLayoutWarning()
        {
            // A warning is shown only when detection produced an orientation and the user picked
            // the non-detected entry; otherwise it is cleared.
            if (!_autoDetectedLayout.HasValue ||
                _selectedLayout == null ||
                _selectedLayout.IsAutoDetected)
            {
                this.LayoutWarning = null;
                return;
            }

            var detectedUiText = _autoDetectedLayout.Value == TrayOrientationEnum.Horizontal
                    ? "Horizontal"
                    : "Vertical";
            // For example, detected Horizontal with "Vertical" chosen names both orientations in
            // the message.
            LayoutWarning = $"Warning: The dropped images appear to be {detectedUiText}. You have manually selected {_selectedLayout.DisplayText}.";
        }

        /// <summary>
        /// Update the view-model state.
        /// </summary>
        protected override void Update(AppState state)
        {
            // Waits until navigation carries a project id and the project exists in state, then
            // runs once; a later state change does not update these values.
            if (!this._initialized && !string.IsNullOrEmpty(this.Store.State.NavigationState.ProjectId))
            {
                var project = AppStateSelectors
                    .GetProject(state, this.Store.State.NavigationState.ProjectId);

                if (project != null)
                {
                    this._initialized = true;

                    this.ProjectName = project.Name;
                    // Copies the project and client ids into the shared wizard context for the
                    // following steps.
                    this.Context.ProjectId = project._id;
                    this.Context.ClientId = project.ClientId;

                    if (project.TrayType == IXTADOR.Shared.Services.ClientResources.DataTransferObjects.TrayTypeEnum.CoreTray)
                        ProjectTypeString = "Core Trays";
                    else if (project.TrayType == IXTADOR.Shared.Services.ClientResources.DataTransferObjects.TrayTypeEnum.ChipTray)
                        ProjectTypeString = "Chip Trays";

                    // Shown for every project, whatever its tray type.
                    ProjectTrayTypeWarning = "Please ensure that the trays you are importing are matches the Project tray type, Chip or Core.";
                }
            }
        }

        /// <inheritdoc />
        public override void BeforeNavigateAway()
        {
            base.BeforeNavigateAway();

            // Written before validating, so the context holds null when no file type is resolved.
            this.Context.FileType = this.SelectedFileType;
            if (this._selectedCropType == null || this._selectedCaptureMode == null || this.Context.FileType == null)
            {
                this.FileTypeValidationError = "Please select a Crop Type and Capture Mode.";
                // On failure, layout and core start position are not copied into the context.
                return;
            }
            this.FileTypeValidationError = null;

            // Defaults to Vertical when no layout is selected.
            this.Context.Layout = this.SelectedLayout?.Layout ?? TrayOrientationEnum.Vertical;
            this.LayoutValidationError = null;
            this.Context.CoreStartPosition = _coreStartPosition;
        }
    }
}
