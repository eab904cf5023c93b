using MvvmCross.Core.ViewModels;
using System;
using System.Linq;

namespace Mitatix.App.Common.Components.PhotoUploads;

    /// <summary>
    /// Represents a file to be uploaded, including associated borehole and box details,
    /// file metadata, and upload state.
    /// Inherits from <see cref="MvxNotifyPropertyChanged"/> to support data-binding notifications.
    /// </summary>
    public class FileToUpload : MvxNotifyPropertyChanged
    {
        private string boxJobId;
        /// <summary>
        /// Gets or sets the job identifier of the box upload.
        /// </summary>
        public string BoxJobId
        {
            get => boxJobId;
            set
            {
                // Each setter returns early when the value is unchanged, so bound views get
                // PropertyChanged only on a real change.
                if (string.Equals(boxJobId, value, StringComparison.Ordinal))
                {
                    return;
                }

                boxJobId = value;
                RaisePropertyChanged(nameof(BoxJobId));
            }
        }

        private string fileName;
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        public string FileName
        {
            get => fileName;
            set
            {
                if (string.Equals(fileName, value, StringComparison.Ordinal))
                {
                    return;
                }

                fileName = value;
                RaisePropertyChanged(nameof(FileName));
            }
        }
        
        private string filePath;
        /// <summary>
        /// Gets or sets the file path of the file.
        /// </summary>
        public string FilePath
        {
            get => filePath;
            set
            {
                if (string.Equals(filePath, value, StringComparison.Ordinal))
                {
                    return;
                }

                filePath = value;
                RaisePropertyChanged(nameof(FilePath));
            }
        }
        
        private string fileExtension;
        /// <summary>
        /// Gets or sets the extension of the file.
        /// </summary>
        public string FileExtension
        {
            get => fileExtension;
            set
            {
                if (string.Equals(fileExtension, value, StringComparison.Ordinal))
                {
                    return;
                }

                fileExtension = value;
                RaisePropertyChanged(nameof(FileExtension));
            }
        }

        
        private System.Windows.Input.ICommand openFileCommand;
        /// <summary>
        /// Gets or sets the ICommand used to open the file later to cross reference borehole ids or also open explorer to a file location.
        /// </summary>
        public System.Windows.Input.ICommand OpenFileCommand
        {
            get => openFileCommand;
            set
            {
                if (Equals(openFileCommand, value))
                {
                    return;
                }

                openFileCommand = value;
                RaisePropertyChanged(nameof(OpenFileCommand));
            }
        }
        
        private FileUploadBorehole borehole;
        /// <summary>
        /// Gets or sets the borehole associated with this file.
        /// </summary>
        public FileUploadBorehole Borehole
        {
            get => borehole;
            set
            {
                if (Equals(borehole, value))
                {
                    return;
                }

                borehole = value;
                RaisePropertyChanged(nameof(Borehole));
            }
        }
        
        private System.Collections.Generic.List<FileUploadBox> boreholeBoxes;
        /// <summary>
        /// Gets or sets boxes of the borehole associated with this file.
        /// </summary>
        public System.Collections.Generic.List<FileUploadBox> BoreholeBoxes
        {
            get => boreholeBoxes;
            set
            {
                if (Equals(boreholeBoxes, value))
                {
                    return;
                }

                boreholeBoxes = value;
                RaisePropertyChanged(nameof(BoreholeBoxes));
            }
        }

        /// <summary>
        /// Indicates returns Y if there is a box associated to this file
        /// </summary>
        public string UploadBoxExistsInBorehole => _existingBox != null ? "Y" : "";
        
        /// <summary>
        /// Changing this also fills BoxName and depths from a saved box, or clears them when
        /// cleared. BoxName in turn may set this back, so the two setters call each other.
        /// </summary>
        private FileUploadBox _existingBox = null;
        /// <summary>
        /// Gets or sets a box already existing that this file prefills against
        /// </summary>
        public FileUploadBox ExistingBox
        {
            get => _existingBox;
            set
            {
                if (Equals(_existingBox, value))
                {
                    return;
                }
                // The old value is kept so the fields are cleared only if BoxName still shows the
                // box that was removed, and a name the user typed is left alone.
                var oldValue = _existingBox;
                
                _existingBox = value;
                // UploadBoxExistsInBorehole is computed from _existingBox, so it must be raised
                // here as well.
                RaisePropertyChanged(nameof(UploadBoxExistsInBorehole));
                RaisePropertyChanged(nameof(ExistingBox));

                // Only a box with a BoxId fills the fields. A new box without an id, like null,
                // falls through to the clearing branch.
                if (value?.BoxId != null)
                {
                    BoxName = value.BoxName;
                    StartDepth = value.StartDepth;
                    EndDepth = value.EndDepth;
                }else if (oldValue?.BoxName == BoxName)
                {
                    BoxName = null;
                    StartDepth = null;
                    EndDepth = null;
                }
            }
        }
        
        private string _boxName = null;
        /// <summary>
        /// Gets or sets the name of box associated with this file
        /// </summary>
        public string BoxName
        {
            get => _boxName;
            set
            {
                if (_boxName == value)
                {
                    return;
                }

                // The field is set before searching boxes, so when ExistingBox sets BoxName back
                // to the same name the equality check stops the loop.
                _boxName = value;
                RaisePropertyChanged(nameof(BoxName));

                //set if a new box or an existing box
                if (_boxName != null && BoreholeBoxes != null)
                {
                    // The name match ignores case. A box in the list with a null BoxName makes
                    // this throw.
                    var existingBox = BoreholeBoxes?.FirstOrDefault(x =>
                        x.BoxName.Equals(_boxName, StringComparison.OrdinalIgnoreCase));
                    
                    //if match then assign, otherwise will check for any other existing match
                    if (ExistingBox == null && existingBox != null)
                    {
                        ExistingBox = existingBox;
                    }
                    else if (ExistingBox != existingBox)
                    {
                        //if this value is different then replace, otherwise leave it alone
                        ExistingBox = existingBox;
                        // Depths are copied from the matched box, or cleared when the name matches
                        // no box.
                        StartDepth = existingBox?.StartDepth;
                        EndDepth = existingBox?.EndDepth;
                    }
                }
            }
        }
        
        private double? startDepth;
        /// <summary>
        /// Gets or sets the start depth of the core.
        /// </summary>
        public double? StartDepth
        {
            get => startDepth;
            set
            {
                if (Nullable.Equals(startDepth, value))
                {
                    return;
                }

                startDepth = value;
                RaisePropertyChanged(nameof(StartDepth));
            }
        }
        
        private double? endDepth;
        /// <summary>
        /// Gets or sets the end depth of the core.
        /// </summary>
        public double? EndDepth
        {
            get => endDepth;
            set
            {
                if (Nullable.Equals(endDepth, value))
                {
                    return;
                }

                endDepth = value;
                RaisePropertyChanged(nameof(EndDepth));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the image orientation is landscape.
        /// Evaluates to true if width is greater than height.
        /// </summary>
        public bool IsLandscape => Width > Height;

        private long fileSize;
        /// <summary>
        /// Gets or sets the size of the file in bytes.
        /// </summary>
        public long FileSize
        {
            get => fileSize;
            set
            {
                if (fileSize == value)
                {
                    return;
                }

                fileSize = value;
                RaisePropertyChanged(nameof(FileSize));
            }
        }
        
        private int width;
        /// <summary>
        /// Gets or sets the width of the image in pixels.
        /// </summary>
        public int Width
        {
            get => width;
            set
            {
                if (width == value)
                {
                    return;
                }
                width = value;
                // IsLandscape depends on Width and Height, so both setters raise it as well.
                RaisePropertyChanged(nameof(IsLandscape));
                RaisePropertyChanged(nameof(Width));
            }
        }

        private int height;
        /// <summary>
        /// Gets or sets the height of the image in pixels.
        /// </summary>
        public int Height
        {
            get => height;
            set
            {
                if (height == value)
                {
                    return;
                }
                height = value;
                RaisePropertyChanged(nameof(IsLandscape));
                RaisePropertyChanged(nameof(Height));
            }
        }

        private int exifRotationDegrees;

        /// <summary>
        /// Quality has it, even if you force rotate the image it will eventually use the base exif data attached
        /// this makes sure we store this value and can use it later, since most times it will have a shit calculation of
        /// portrait when it should be landscape and vice versa
        /// </summary>
        public int ExifRotationDegrees
        {
            get => exifRotationDegrees;
            set
            {
                if (exifRotationDegrees == value)
                {
                    return;
                }
                exifRotationDegrees = value;
                RaisePropertyChanged(nameof(ExifRotationDegrees));
            }
        }
    
        /// <summary>
        /// Gets or sets an error message if applicable. sometimes if doesnt have height or other meta data
        /// </summary>
        private string error;
        public string Error
        {
            get => error;
            internal set
            {
                if (string.Equals(error, value, StringComparison.Ordinal))
                {
                    return;
                }
                error = value;
                RaisePropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// Local state: user marked this captured core photo for removal at upload time.
        /// </summary>
        private bool _isMarkedForRemoval;
        
        public bool IsMarkedForRemoval
        {
            get => _isMarkedForRemoval;
            set
            {
                if (_isMarkedForRemoval == value)
                {
                    return;
                }

                _isMarkedForRemoval = value;
                // ToggleRemovalCommand is raised too, so bindings read the getter again, which
                // builds a new MvxCommand on each read.
                RaisePropertyChanged(nameof(ToggleRemovalCommand));
                RaisePropertyChanged(nameof(IsMarkedForRemoval));
                RaisePropertyChanged(() => IsMarkedForRemoval);
            }
        }

        public System.Windows.Input.ICommand ToggleRemovalCommand => new MvxCommand(() =>
        {
            // Flips the flag through the setter, so the change notifications are still raised.
            IsMarkedForRemoval = !IsMarkedForRemoval;
        });
    }
