/*
 * String constants only, one for each bindable property of the report dialogs. Each value must
 * equal its property's name, so renaming a property means changing both the constant and its text;
 * otherwise bindings listening for the old name stop updating.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs
{
    /// <summary>
    /// Names of the report dialogs' bindable properties, raised by name from their setters; each
    /// value is the name of the property it stands for.
    /// </summary>
    public static class PropertyNames
    {
        /// <summary>
        /// These are compile-time constants, so code in other assemblies gets the text copied in at
        /// build time and must be rebuilt to see a changed value.
        /// </summary>
        public const string ApplyCallback = "ApplyCallback";
        public const string ApplyChangesCommand = "ApplyChangesCommand";
        public const string Boundaries = "Boundaries";
        public const string BoreholeId = "BoreholeId";
        public const string ClientId = "ClientId";
        public const string DepthReport = "DepthReport";
        public const string DistinctBoundaryItems = "DistinctBoundaryItems";
        public const string From = "From";
        /// <summary>
        /// Report name and report type each have an error flag here and a validation name further
        /// down.
        /// </summary>
        public const string HasReportNameError = "HasReportNameError";
        public const string HasReportTypeError = "HasReportTypeError";
        public const string ImportIntoExistingReportGroup = "ImportIntoExistingReportGroup";
        public const string ImportIntoNewReportGroup = "ImportIntoNewReportGroup";
        public const string ProjectId = "ProjectId";
        public const string ReportDescription = "ReportDescription";
        public const string ReportName = "ReportName";
        public const string ReportNameValidation = "ReportNameValidation";
        public const string ReportTypes = "ReportTypes";
        public const string ReportTypeValidation = "ReportTypeValidation";
        public const string SelectedColorPalette = "SelectedColorPalette";
        public const string SelectedExternalReportCollection = "SelectedExternalReportCollection";
        public const string To = "To";
    }
}
