using Mitatix.App.Common.Components.PhotoUploads;

namespace Mitatix.App.Common.Components.Telemetry.Messages
{
    /// <summary>
    /// Event names sent to telemetry; renaming one splits its data across two names.
    /// </summary>
    public static class TelemetryEvent
    {
        /// <summary>
        /// A user selected an image asset (jpeg, png, gif, bmp, etc.), product <br />
        /// Target: <see cref="RecommendedImageSelectionViewModel" />, <see cref="ProductColumnViewModel" />
        /// </summary>
        public const string SelectedImageProduct = "Selected Image Product";

        /// <summary>
        /// Core log events are named for create, publish toggle and delete.
        /// </summary>
        public const string TrayImageMeasure = "Tray Image Measure";
        public const string CoreLogCreate = "Core Log Create";
        public const string CoreLogPublishToggle = "Core Log Publish Toggle";
        public const string CoreLogDelete = "Core Log Delete";
    }
    /// <summary>
    /// Scene names sent to telemetry; some differ from their view names, e.g. MosaicView is
    /// "Borehole View".
    /// </summary>
    public static class TelemetryScene
    {
        /// <summary>
        /// <see cref="MaskEditorViewModel"/>
        /// </summary>
        public const string TrayMaskEditorView = "Tray Mask Editor";

        /// <summary>
        /// <see cref="MaskEditingSelectorViewModel"/>
        /// </summary>
        public const string TrayMaskEditingSelectorView = "Tray Mask Editing Selector";

        /// <summary>
        /// <see cref="BoreholeFinderViewModel"/>
        /// </summary>
        public const string BoreholeFinderView = "Project View";

        /// <summary>
        /// <see cref="MosaicViewModel"/>
        /// </summary>
        public const string MosaicView = "Borehole View";

        /// <summary>
        /// <see cref="TrayViewModel"/>
        /// </summary>
        public const string TrayView = "Box View";

        /// <summary>
        /// <see cref="ProjectSpectralClassificationBaseViewModel"/>
        /// </summary>
        public const string ProjectSpectralClassificationBaseViewModel = "Project Spectral Classification View";

        /// <summary>
        /// Borehole and box scenes are kept apart so usage can be compared by level.
        /// </summary>
        public const string BoreholeBoundaryLogConfigurationView = "Borehole Core Logs";
        public const string BoxBoundaryLogConfigurationView = "Box Core Logs";
        public const string BoreholeClassificationSidePanelView = "Borehole Spectral Classification";
        public const string BoxClassificationSidePanelView = "Box Spectral Classification";
    }
}
