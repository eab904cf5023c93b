/*
 * Feeds a side panel that lists the current borehole's segments that carry errors or warnings,
 * built from the store's segment depth editing state. Update takes the project and borehole ids
 * from the first state it sees. When the borehole's editable segments timestamp changes, it clears
 * and refills both lists across every box, then recolours rows that match the current selection; a
 * change to the selection timestamp alone only recolours. Row actions become select or add
 * messages dispatched with the captured ids.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Wpf.Telemetries;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class SegmentWarningErrorSidePanelViewModel : MvxComponent<AppState>
    {
        private readonly IStore<AppState> _store;
        private readonly IExternalAnalytics _analytics;
        private string _projectId;
        private string _boreholeId;
        public string Title { get; } = "Warnings and Errors";
        private ObservableCollection<SegmentErrorDisplayModel> _errorSegments = new ObservableCollection<SegmentErrorDisplayModel>();
        private ObservableCollection<SegmentWarningDisplayModel> _warningSegments = new ObservableCollection<SegmentWarningDisplayModel>();
        /// <summary>
        /// Once set, the ids from the first state are kept, so later navigation changes in AppState
        /// do not move the panel to another borehole.
        /// </summary>
        private bool _initialized = false;

        public SegmentWarningErrorSidePanelViewModel(IStore<AppState> store, IExternalAnalytics analytics) : base(store)
        {
            _store = store;
            _analytics = analytics;
        }

        /// <summary>
        /// Only the first call has any effect; Update calls it every time so the ids exist before
        /// any list is built.
        /// </summary>
        public void Initialize(AppState appState)
        {
            if (!_initialized)
            {
                _initialized = true;
                _boreholeId = appState.NavigationState.BoreholeId;
                _projectId = appState.NavigationState.ProjectId;
            }
        }

        public ObservableCollection<SegmentErrorDisplayModel> ErrorSegments
        {
            get => _errorSegments;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // assigning the same instance raises nothing.
                if (Equals(_errorSegments, value))
                {
                    return;
                }
                _errorSegments = value;
                // NoErrorsOrWarnings depends on both counts, so it is raised whenever either
                // collection is replaced.
                RaisePropertyChanged(() => NoErrorsOrWarnings);
                RaisePropertyChanged(() => ErrorSegments);
            }
        }

        public ObservableCollection<SegmentWarningDisplayModel> WarningSegments
        {
            get => _warningSegments;
            set
            {
                if (Equals(_warningSegments, value))
                {
                    return;
                }
                _warningSegments = value;
                RaisePropertyChanged(() => NoErrorsOrWarnings);
                RaisePropertyChanged(() => WarningSegments);
            }
        }

        /// <summary>
        /// Because SetErrors and SetWarnings fill the existing collections rather than replacing
        /// them, the setters never fire during a rebuild, and Update raises this property itself
        /// afterwards.
        /// </summary>
        public bool NoErrorsOrWarnings => ErrorSegments.Count == 0 && WarningSegments.Count == 0;

        protected override void Update(AppState appState)
        {
            Initialize(appState);

            var borehole = appState.SegmentDepthEditingState.GetBoreholeSegmentState(_boreholeId);
            // The lists are rebuilt only when DidChange reports a new editable segments timestamp,
            // not on every store update.
            if (DidChange(borehole.EditableSegmentsLastUpdated))
            {
                // A failure in any step is sent to analytics and swallowed, so the lists can be
                // left partly filled until the next timestamp change.
                try
                {
                    SetErrors(borehole, _store);
                    SetWarnings(borehole, _store);
                    // Rebuilt rows start Transparent, so highlighting must be reapplied after each
                    // rebuild.
                    HighlightSelectedSegments(borehole);
                    RaisePropertyChanged(() => NoErrorsOrWarnings);
                }
                catch (Exception e)
                {
                    _analytics.TrackException(e, "SegmentWarningErrorSidePanel.Update");
                }
            }
            // A selection-only change recolours the existing rows without rebuilding them.
            if (DidChange(borehole.SelectedSegments.LastUpdated("SegmentsViewModel.SegmentDepthEditingState.SelectedSegmentsLastUpdated")))
            {
                HighlightSelectedSegments(borehole);
            }
        }

        /// <summary>
        /// A row is Cyan when any selected segment shares its id, otherwise Transparent. For
        /// example, with selected ids {a} and error rows a and b, row a becomes Cyan and row b
        /// Transparent. A segment present in both lists is coloured in both.
        /// </summary>
        private void HighlightSelectedSegments(BoreholeSegmentState state)
        {
            foreach (var segment in ErrorSegments)
            {
                if (state.SelectedSegments.Object.FirstOrDefault(x => x.Segment._id == segment.Id) != null)
                {
                    segment.SelectedColour = "Cyan";
                }
                else
                {
                    segment.SelectedColour = "Transparent";
                }
            }
            foreach (var segment in WarningSegments)
            {
                if (state.SelectedSegments.Object.FirstOrDefault(x => x.Segment._id == segment.Id) != null)
                {
                    segment.SelectedColour = "Cyan";
                }
                else
                {
                    segment.SelectedColour = "Transparent";
                }
            }
        }

        /// <summary>
        /// Each action method sends the row's box id and segment together with the captured project
        /// and borehole ids; only the message type differs between them.
        /// </summary>
        public void SelectSegment(SegmentDisplayModel segment)
        {
            var selectMessage = new SelectSegmentMessage(_projectId, _boreholeId, segment.BoxId, segment.Segment);
            Dispatch(selectMessage);
        }

        public void AddSegment(SegmentDisplayModel segment)
        {
            var addMessage = new AddSelectedSegmentMessage(_projectId, _boreholeId, segment.BoxId, segment.Segment);
            Dispatch(addMessage);
        }

        public void AddConcurrentSegments(SegmentDisplayModel segment)
        {
            var message = new AddConcurrentSegmentsMessage(_projectId, _boreholeId, segment.BoxId, segment.Segment);
            Dispatch(message);
        }

        public void SelectConcurrentSegments(SegmentDisplayModel segment)
        {
            var message = new SelectConcurrentSegmentsMessage(_projectId, _boreholeId, segment.BoxId, segment.Segment);
            Dispatch(message);
        }

        private void SetErrors(BoreholeSegmentState borehole, IStore<AppState> store)
        {
            // The collection is cleared in place, so bound views keep the same instance and
            // receive the removal notifications.
            ErrorSegments.Clear();
            // ToList snapshots the boxes before iterating. Rows follow box order, then segment
            // order within each box.
            foreach (var box in borehole.Boxes.ToList())
            {
                // Only segments with at least one error entry are listed. A segment with both
                // errors and warnings also appears in the warning list.
                var errorSegments = box.Value.EditableSegments.Object.Where(x => x.Errors.Count > 0);
                foreach (var segment in errorSegments)
                {
                    var displayModel = new SegmentErrorDisplayModel(_boreholeId, box.Key, segment, store);
                    ErrorSegments.Add(displayModel);
                }
            }
            RaisePropertyChanged(() => ErrorSegments);
        }

        private void SetWarnings(BoreholeSegmentState borehole, IStore<AppState> store)
        {
            WarningSegments.Clear();
            foreach (var box in borehole.Boxes.ToList())
            {
                var warningSegments = box.Value.EditableSegments.Object.Where(x => x.Warnings.Count > 0);
                foreach (var segment in warningSegments)
                {
                    var displayModel = new SegmentWarningDisplayModel(_boreholeId, box.Key, segment, store);
                    WarningSegments.Add(displayModel);
                }
            }
            RaisePropertyChanged(() => WarningSegments);
        }

        /// <summary>
        /// Base class for one row. Its Update is empty, so rows do not react to store changes
        /// themselves; Name, Colour and Issue are read from the wrapped segment on each access.
        /// </summary>
        public abstract class SegmentDisplayModel : MvxComponent<AppState>
        {
            public IEditableSegment Segment { get; }
            public string Id => Segment._id;
            public string BoreholeId { get;}
            public string BoxId { get; }
            /// <summary>
            /// Stays Transparent until HighlightSelectedSegments assigns a colour.
            /// </summary>
            private string _selectedColour = "Transparent";

            public SegmentDisplayModel(string boreholeId, string boxId, IEditableSegment segment, IStore<AppState> store) : base(store)
            {
                Segment = segment;
                BoreholeId = boreholeId;
                BoxId = boxId;
            }

            public abstract string Issue { get; }
            public IXTADOR.Shared.Services.General.Colour.IHaveColour Colour => Segment.Colour;

            public string SelectedColour
            {
                get => _selectedColour;
                set
                {
                    // Assigning the same colour again raises no change notification.
                    if (string.Equals(_selectedColour, value))
                    {
                        return;
                    }
                    _selectedColour = value;
                    RaisePropertyChanged(() => SelectedColour);
                }
            }
            public string Name => Segment.Name;

            protected override void Update(AppState state)
            {
            }
        }

        public class SegmentErrorDisplayModel : SegmentDisplayModel
        {
            public SegmentErrorDisplayModel(string boreholeId, string boxId, IEditableSegment segment, IStore<AppState> store) : base(boreholeId, boxId, segment, store)
            {
            }
            /// <summary>
            /// Shows the first value the segment's Errors collection enumerates, or an empty string
            /// when there is none; any further errors are not displayed.
            /// </summary>
            public override string Issue => Segment.Errors.Values.FirstOrDefault() ?? "";
        }

        public class SegmentWarningDisplayModel : SegmentDisplayModel
        {
            public SegmentWarningDisplayModel(string boreholeId, string boxId, IEditableSegment segment, IStore<AppState> store) : base(boreholeId, boxId, segment, store)
            {
            }

            /// <summary>
            /// Same rule as the error row, applied to the segment's Warnings collection.
            /// </summary>
            public override string Issue => Segment.Warnings.Values.FirstOrDefault() ?? "";
        }
    }
}
