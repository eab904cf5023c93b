using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Report.Settings;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ReportManagement;
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic
{
    /// <summary>
    /// Download progress of a borehole's data.
    /// </summary>
    public enum BoreholeStatus
    {
        None,
        Downloading,
        Downloaded

    }

    /// <summary>
    /// StartDepth and EndDepth are the depth limits, and the Visible pair is the range currently
    /// shown inside them.
    /// </summary>
    public interface IBoreholeDepthItem
    {
        double EndDepth { get; }
        double StartDepth { get; }

        double VisibleStartDepth { get; }
        double VisibleEndDepth { get; }

        /// <summary>
        /// Moves the outer depth limits, not the visible window.
        /// </summary>
        void ChangeDepthLimits(double min, double max);
        void ChangeVisibleDepth(double start, double end);
    }

    /// <summary>
    /// All a <see cref="IHeightMeasurer"/> can do for us is give as a height
    /// for our rendered surface when given an available width.
    /// </summary>
    public interface IHeightMeasurer
    {
        /// <summary>
        /// Lets the layout ask for a height at a given width, so height can follow the content's
        /// aspect.
        /// </summary>
        double DisplayHeightFor(double availableWidth);
    }

    /// <summary>
    /// A boundary report placed in the borehole view, with its report model, names and boundaries.
    /// </summary>
    public interface IBoundaryItem : IBoreholeItem, IBoreholeDepthItem
    {
        BoreholeReportModel Model { get; }
        string ReportName { get; }
        string ReportDescription { get; }

        string AliasName { get; }

        string BoundaryId { get; }
        IEnumerable<BoundaryDisplay> Boundaries { get; }
    }

    /// <summary>
    /// A graph report placed in the borehole view; Remove takes it out of the view.
    /// </summary>
    public interface IGraphItem : IBoreholeItem, IBoreholeDepthItem
    {
        BoreholeReportModel Model { get; }

        void Remove();
    }

    /// <summary>
    /// Implemented by items that come from an imported report.
    /// </summary>
    public interface IImportedReport
    {
        ImportedReport ImportedReport { get; }
    }

    /// <summary>
    /// A <see cref="IBoreholeItem"/> is all objects (ie report view models, or core photos)
    /// that can be injected into the Borehole View
    /// </summary>
    public interface IBoreholeItem : IBoreholeDepthItem
    {
        string ProjectId { get; }
        string BoreholeId { get; }

        /// <summary>
        /// The Order coordinate tells us the vertical placement of the item within the borehole item group.
        /// The lower the Order value, the higher in the borehole view the item will be displayed.
        /// </summary>
        int Order { get; set; }
        /// <summary>
        /// Kept separately from Order; the contract does not say how the two differ.
        /// </summary>
        int DisplayOrder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this item is imported report.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this item is imported report; otherwise, <c>false</c>.
        /// </value>
        bool IsImportedReport { get; set; }

        bool IsVisible { get; set; }

        /// <summary>
        /// Gets or sets the instance ID.  Has the format {ReportVersionKey}-{(int)ReportType}-{InstanceNumber}
        /// Where ReportVersionKey is the AppState.Key to determine which report version to show, otherwise
        /// the combobox will show SystemReports as the selected value;
        /// ReportType is the enum selected in Report Metadata for the reports (e.g. gamma spectral)
        /// InstanceNumber is the current 0 based instance ID (-1 is invalid).
        /// </summary>
        string InstanceId { get; set; }

        /// <summary>
        /// Gets a value indicating whether [data loaded].
        /// </summary>
        /// <value>
        /// <c>true</c> if [data loaded]; otherwise, <c>false</c>.
        /// </value>
        bool DataLoaded { get; }

        /// <summary>
        /// Gets the maximum width for the view model, in pixels.
        /// </summary>
        /// <value>
        /// The width of the maximum.
        /// </value>
        int MaxWidth { get; }

        /// <summary>
        /// Gets or sets the width for the view model, in pixels.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        int Width { get; set; }

        /// <summary>
        /// Gets a user friendly title, geared for a single line heading above the contents.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Identifies the backing file of the item, where there is one.
        /// </summary>
        string FileId { get; }

        int LeftMargin { get; set; }

        bool AllowExport { get; set; }

        bool CanConfigure { get; }
        bool ShowTooltip { get; set; }

        /// <summary>
        /// Calculates the zoom level required to get this report viewport's ideal pixels per meter.
        /// </summary>
        double ZoomRatio();

        /// <summary>
        /// Gets or sets the delegate.
        /// </summary>
        /// <value>
        /// The delegate.
        /// </value>
        IBoreholeItemDelegate Delegate { get; set; }

        bool IsDragging { get; set; }
        bool IsDropTarget { get; set; }

        /// <summary>
        /// Settable callback taking a series name, so the host decides how a series is opened.
        /// </summary>
        Action<string> OpenSeriesCallback { get; set; }

        /// <summary>
        /// Selects the named data.
        /// </summary>
        /// <param name="dataName">Name of the data.</param>
        void SelectNamedData(string dataName);

        /// <summary>
        /// Changes the named data visibility.
        /// </summary>
        /// <param name="dataName">Name of the data.</param>
        /// <param name="isVisible">if set to <c>true</c> [is visible].</param>
        void ChangeNamedDataVisibility(string dataName, bool isVisible);

        /// <summary>
        /// Changes the categorization settings
        /// </summary>
        /// <param name="dataName">Name of the data.</param>
        /// <param name="settings">The selected categorization settings</param>
        void ChangeCategorizationSettings(string dataName, CategorizationSettings settings);
            
        /// <summary>
        /// Lets the host force a PropertyChanged for state held in the report settings panel.
        /// </summary>
        void RaiseIsLinkedInReportSettingsOpenPropertyChanged();
        void RaiseIsMouseOverInReportSettingsOpenPropertyChanged();
    }

    /// <summary>
    /// A startup delegate for an <see cref="IBoreholeItem"/>
    /// </summary>
    public interface IBoreholeItemStartup
    {
        /// <summary>
        /// Initialises the item from display options directly rather than through normal
        /// navigation.
        /// </summary>
        void ManualInit(ReportDisplayOptions reportOptions);
        /// <summary>
        /// Series to select once the item is set up.
        /// </summary>
        string SeriesToSelect { get; set; }

        Reports.GraphTypes.ReportGraphTypeModel SelectedGraphType { get; set; }
    }

    /// <summary>
    /// A delegate for a <see cref="IBoreholeItem"/>
    /// </summary>
    public interface IBoreholeItemDelegate
    {
        /// <summary>
        /// Raised when the user, not code, moves the visible depth, so other items can follow
        /// without feedback loops.
        /// </summary>
        void UserChangedVisibleDepth(IBoreholeItem boreholeItem);

        /// <summary>
        /// Informs the delegate that the item has received its data
        /// </summary>
        /// <param name="boreholeItem">The borehole item.</param>
        void DataLoaded(IBoreholeItem boreholeItem);

        /// <summary>
        /// Informs the delegate that the user has selected a depth
        /// </summary>
        /// <param name="boreholeItem">The borehole item.</param>
        /// <param name="selectedDepth">The selected depth.</param>
        void DepthSelected(IBoreholeItem boreholeItem, double selectedDepth);

        /// <summary>
        /// Raised as the hover depth changes, so other items can draw a matching marker.
        /// </summary>
        void HoverDepthChanged(IBoreholeItem boreholeItem, double hoverDepth);

        /// <summary>
        /// Informs the delegate that the user has clicked on a series.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="seriesName"></param>
        void SeriesSelected(IBoreholeItem source, string seriesName);

        /// <summary>
        /// Informs the delegate that the visibility of a series for a report has changed
        /// </summary>
        /// <param name="source"></param>
        /// <param name="name"></param>
        /// <param name="isVisible"></param>
        void SeriesVisibilityChanged(IBoreholeItem source, string name, bool isVisible);
        
        /// <summary>
        /// Both are named for background-thread callers, so implementors must handle adds and
        /// removes arriving off the UI thread.
        /// </summary>
        void AddItemFromBackgroundThread(IBoreholeItem item);
        void RemoveItemFromBackgroundThread(IBoreholeItem item);
    }
}
