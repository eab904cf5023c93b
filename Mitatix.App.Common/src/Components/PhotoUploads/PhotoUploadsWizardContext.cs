/*
 * Holds the choices gathered across a photo upload wizard: the target project and client, the file
 * type, tray layout, core start position, measurement unit and file name pattern, plus the files
 * and boreholes picked and the import job responses keyed by string. The Selectable classes below
 * each pair display text, and an icon or image path, with one enum or flag value.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.JobManagerService.DataTransferObjects;

namespace Mitatix.App.Common.Components.PhotoUploads;
    public class PhotoUploadsWizardContext
    {
        public string ProjectId { get; set; }
        public string ClientId { get; set; }
        public SelectableFileType FileType { get; set; }
        public TrayOrientationEnum Layout { get; set; }
        /// <summary>
        /// Starts as an empty list, so files can be added without a null check unless null is
        /// assigned later.
        /// </summary>
        public List<FileToUpload> Files { get; set; } = new List<FileToUpload>();
        public CoreStartPositionEnum CoreStartPosition { get; set; } = CoreStartPositionEnum.TopRight;

        /// <summary>
        /// True for TopLeft and BottomRight, the diagonal pair; with the default TopRight start it
        /// is false, and BottomLeft also gives false.
        /// </summary>
        public bool IsTLBR
        {
            get
            {
                return CoreStartPosition == CoreStartPositionEnum.TopLeft ||
                       CoreStartPosition == CoreStartPositionEnum.BottomRight;
            }
        }

        public List<FileUploadBorehole> Boreholes { get; set; } = new List<FileUploadBorehole>();
        public bool InFeet { get; set; }
        public string FilePattern { get; set; }
        /// <summary>
        /// Starts empty; keys are plain strings, so setting through the indexer replaces an entry
        /// with the same key, while Add with that key would throw.
        /// </summary>
        public Dictionary<string, BoreholeImportJobResponse> JobResponses { get; set; } = new Dictionary<string, BoreholeImportJobResponse>();
    }

    public class SelectableFileType
    {
        public string DisplayText { get; set; }
        public int FileTypeId { get; set; }
        public string ImagePath { get; set; }
        public CropTypeEnum CropType { get; set; }
        public CaptureModeEnum CaptureMode { get; set; }
    }

    public class SelectableCropType
    {
        public string DisplayText { get; set; }
        public CropTypeEnum CropType { get; set; }
        public string Icon { get; set; }
    }

    public class SelectableCaptureMode
    {
        public string DisplayText { get; set; }
        public CaptureModeEnum CaptureMode { get; set; }
        public string Icon { get; set; }
    }

    public class SelectableLayout
    {
        public string DisplayText { get; set; }
        public TrayOrientationEnum Layout { get; set; }
        public bool IsAutoDetected { get; set; }
        public string Icon { get; set; }
    }

    public class SelectableMeasurementUnit
    {
        public string DisplayText { get; set; }
        public string ShortLabel { get; set; }
        public bool InFeet { get; set; }
    }

    public class SelectableCoreStartPosition
    {
        public string DisplayText { get; set; }
        public CoreStartPositionEnum Position { get; set; }
        /// <summary>
        /// Each flag compares Position to a single value, so at most one of the four is true.
        /// </summary>
        public bool IsTopLeft => Position == CoreStartPositionEnum.TopLeft;
        public bool IsTopRight => Position == CoreStartPositionEnum.TopRight;
        public bool IsBottomLeft => Position == CoreStartPositionEnum.BottomLeft;
        public bool IsBottomRight => Position == CoreStartPositionEnum.BottomRight;
    }
