/*
 * Side panel view model that mirrors the current borehole's segment selection from the store and
 * dispatches edit actions for it. Update rebuilds the displayed list only when the selection or
 * the editing lock timestamp changes. It sorts the selection by depth, links each display model to
 * its neighbours, and recomputes lock state, combinability and whether the selection is
 * continuous. The commands then read SelectedSegments, the stored depth point and the two depth
 * text fields to build CombineSegmentsAction, SplitSegmentAction, UpdateContinuousSegments or
 * UpdateAllSelectedSegmentsProperties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Extensions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class SelectedSegmentsSidePanelViewModel : MvxComponent<AppState>, IActionableViewModel
    {
        private readonly IStore<AppState> _store;
        /// <summary>
        /// Position picked inside one selected segment, copied from the store in Update. Null
        /// disables splitting and makes DepthValue null.
        /// </summary>
        private SegmentDepthPoint _depthPoint;

        public string Title { get; } = "Selected Segments";
        
        private ObservableCollection<SegmentDisplayModel> _selectedSegments = new ObservableCollection<SegmentDisplayModel>();
        /// <summary>
        /// Replacing the whole collection re-raises the commands and DepthValue because they all
        /// read it. Update instead mutates the existing collection and raises SelectedSegments
        /// itself.
        /// </summary>
        public ObservableCollection<SegmentDisplayModel> SelectedSegments {
            get {
                return _selectedSegments;
            }
            set {
                if (Equals(_selectedSegments, value)) return;
                _selectedSegments = value;
                RaisePropertyChanged(() => CombineSegmentsCommand);
                RaisePropertyChanged(() => SplitSegmentCommand);
                RaisePropertyChanged(() => ConfirmContinuousSegmentsDepthCommand);
                RaisePropertyChanged(() => ConfirmSegmentsCommand);
                RaisePropertyChanged(() => DepthValue);
                RaisePropertyChanged(() => SelectedSegments);
            }
        }

        public SelectedSegmentsSidePanelViewModel(IStore<AppState> store) : base(store)
        {
            _store = store;
            
        }

        /// <summary>
        /// Both action lists return a new empty collection on each read, so this panel contributes
        /// no actions.
        /// </summary>
        public ObservableCollection<object> MainActions
        {
            get { return new ObservableCollection<object>(); }
        }

        public ObservableCollection<object> CollapsedActions
        {
            get { return new ObservableCollection<object>(); }
        }

        private Action _actionsChanged;
        public Action ActionsChanged {
            get {
                return _actionsChanged;
            }
            set {
                if (Equals(_actionsChanged, value)) return;
                _actionsChanged = value;
                RaisePropertyChanged(() => ActionsChanged);
            }
        }

        public bool StaysOpen {
            get { return true; }
        }

        /// <summary>
        /// Each command getter creates a fresh MvxCommand, so raising a command property just makes
        /// bound views fetch a new one.
        /// </summary>
        public ICommand CombineSegmentsCommand {
            get { return new MvxCommand(CombineSegments); }
        }

        public ICommand SplitSegmentCommand {
            get { return new MvxCommand(SplitSegment); }
        }

        public ICommand ConfirmContinuousSegmentsDepthCommand {
            get { return new MvxCommand(SetContinuousSegmentsDepth); }
        }

        public ICommand ConfirmSegmentsCommand {
            get { return new MvxCommand(ApplyAllChangesToSelectedSegments); }
        }

        /// <summary>
        /// Dispatches only when the selection is non-empty and every segment is in the first
        /// segment's box. A selection that is empty or spans several boxes leaves boxId null, and
        /// nothing is sent.
        /// </summary>
        private void CombineSegments() {
            var selectedSegments = SelectedSegments.Select(x => x.Segment);
            string boxId = null;
            string boreholeId = null;
            if (SelectedSegments.Count > 0) {
                var projectId = SelectedSegments[0].ProjectId;
                boxId = SelectedSegments[0].BoxId;
                boreholeId = SelectedSegments[0].BoreholeId;
            }
            foreach (SegmentDisplayModel segment in SelectedSegments) {
                if (boxId != segment.BoxId) {
                    boxId = null;
                    break;
                }
            }
            if (boxId != null && boreholeId != null) {
                Dispatch(new CombineSegmentsAction(_projectId, boreholeId, boxId, selectedSegments));
            }
        }

        /// <summary>
        /// Splits only the selected segment whose Id equals the depth point's SegmentId. If that
        /// segment is no longer selected, the call does nothing.
        /// </summary>
        private void SplitSegment() {
            if (_depthPoint != null) {
                SegmentDisplayModel selectedSegment = SelectedSegments.FirstOrDefault(x => x.Id == _depthPoint.SegmentId);
                if (selectedSegment != null) {
                    Dispatch(new SplitSegmentAction(selectedSegment.ProjectId, selectedSegment.BoreholeId, selectedSegment.BoxId,
                        selectedSegment.Segment, _depthPoint));
                }
            }
        }

        /// <summary>
        /// Dispatches only when something is selected and both depth texts parse via
        /// SegmentDisplayModel.TryParse. The borehole and project come from the first selected
        /// segment, and the gaps flag is passed as it is.
        /// </summary>
        public void SetContinuousSegmentsDepth() {
            var selectedSegments = SelectedSegments.Select(x => x.Segment);
            string boreholeId = null;
            string projectId = null;
            if (SelectedSegments.Count > 0) {
                boreholeId = SelectedSegments[0].BoreholeId;
                projectId = SelectedSegments[0].ProjectId;
            }
            double startDepth;
            double endDepth;
            if (boreholeId != null && SegmentDisplayModel.TryParse(_continuousSegmentsStartDepth, out startDepth) && SegmentDisplayModel.TryParse(_continuousSegmentsEndDepth, out endDepth)) {
                Dispatch(new UpdateContinuousSegments(projectId, boreholeId, selectedSegments, startDepth, endDepth, DoesContinuousSegmentsIncludeGaps));
            }
        }

        private void ApplyAllChangesToSelectedSegments() {
            var updateActions = new List<ISelectedSegmentsPropertiesAction>();
            foreach (SegmentDisplayModel segment in SelectedSegments) {
                var segmentUpdates = segment.GetPropertiesToUpdate();
                updateActions.AddRange(segmentUpdates);
            }
            // Reads SelectedSegments[0], so an empty selection dispatches nothing.
            if (SelectedSegments.Count == 0) return;
            Dispatch(new UpdateAllSelectedSegmentsProperties(_projectId, SelectedSegments[0].BoreholeId, updateActions));
        }


        /// <summary>
        /// Needs an unlocked borehole and two parseable depths with start strictly below end. For
        /// example, "2" and "5" pass, while "5" and "5" do not.
        /// </summary>
        public bool CanConfirmContinuousSegmentsDepth {
            get {
                if (!IsBoreholeUnlocked) {
                    return false;
                }
                double startDepth;
                double endDepth;
                return SegmentDisplayModel.TryParse(_continuousSegmentsStartDepth, out startDepth) && SegmentDisplayModel.TryParse(_continuousSegmentsEndDepth, out endDepth) && startDepth < endDepth;
            }
        }

        private bool _canCombineSegments;
        public bool CanCombineSegments
        {
            get {
                return _canCombineSegments;
            }
            set {
                if (_canCombineSegments == value) return;
                _canCombineSegments = value;
                RaisePropertyChanged(() => CanCombineSegments);
            }
        }

        public bool HasDepthPoint {
            get {
                return IsBoreholeUnlocked && _depthPoint != null;
            }
        }

        private bool _isBoreholeUnlocked;
        /// <summary>
        /// HasDepthPoint, CanConfirmSegments and CanConfirmContinuousSegmentsDepth all depend on
        /// this flag, so its setter re-raises them.
        /// </summary>
        public bool IsBoreholeUnlocked {
            get {
                return _isBoreholeUnlocked;
            }
            set {
                if (_isBoreholeUnlocked == value) return;
                _isBoreholeUnlocked = value;
                RaisePropertyChanged(() => CanConfirmContinuousSegmentsDepth);
                RaisePropertyChanged(() => HasDepthPoint);
                RaisePropertyChanged(() => CanConfirmSegments);
                RaisePropertyChanged(() => IsBoreholeUnlocked);
            }
        }

        public bool CanConfirmSegments {
            get {
                if (!IsBoreholeUnlocked) {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Converts the depth point's vertical fraction into an absolute depth within the picked
        /// segment, rounded to five decimals. Example: StartDepth 10, EndDepth 12 and
        /// DepthPointPercY 0.25 give 2 × 0.25 + 10 = 10.5.
        /// </summary>
        public double? DepthValue {
            get {
                if (_depthPoint != null) {
                    var selectedSegment = SelectedSegments.FirstOrDefault(x => x.Id == _depthPoint.SegmentId);
                    if (selectedSegment != null) {
                        return Math.Round((selectedSegment.Segment.EndDepth - selectedSegment.Segment.StartDepth) * _depthPoint.DepthPointPercY + selectedSegment.Segment.StartDepth, 5);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// This flag is passed to UpdateContinuousSegments when the continuous depths are
        /// confirmed.
        /// </summary>
        private bool _doesContinuousSegmentsIncludeGaps = false;
        public bool DoesContinuousSegmentsIncludeGaps {
            get { return _doesContinuousSegmentsIncludeGaps; }
            set {
                if (_doesContinuousSegmentsIncludeGaps == value) return;
                _doesContinuousSegmentsIncludeGaps = value;
                RaisePropertyChanged(() => ConfirmContinuousSegmentsDepthCommand);
                RaisePropertyChanged(() => DoesContinuousSegmentsIncludeGaps);
            }
        }

        private bool _hasContinuousSegments = false;
        public bool HasContinuousSegments {
            get { return _hasContinuousSegments; }
            set {
                if (_hasContinuousSegments == value) return;
                _hasContinuousSegments = value;
                RaisePropertyChanged(() => HasContinuousSegments);
            }
        }

        private string _continuousSegmentsStartDepth;
        public string ContinuousSegmentsStartDepth {
            get {
                return _continuousSegmentsStartDepth;
            }
            set {
                if (string.Equals(_continuousSegmentsStartDepth, value)) return;
                _continuousSegmentsStartDepth = value;
                RaisePropertyChanged(() => ConfirmContinuousSegmentsDepthCommand);
                RaisePropertyChanged(() => CanConfirmContinuousSegmentsDepth);
                RaisePropertyChanged(() => ContinuousSegmentsStartDepth);
                RaisePropertyChanged(() => CanConfirmContinuousSegmentsDepth);
            }
        }

        private string _continuousSegmentsEndDepth;
        public string ContinuousSegmentsEndDepth {
            get {
                return _continuousSegmentsEndDepth;
            }
            set {
                if (string.Equals(_continuousSegmentsEndDepth, value)) return;
                _continuousSegmentsEndDepth = value;
                RaisePropertyChanged(() => ConfirmContinuousSegmentsDepthCommand);
                RaisePropertyChanged(() => CanConfirmContinuousSegmentsDepth);
                RaisePropertyChanged(() => ContinuousSegmentsEndDepth);
                RaisePropertyChanged(() => CanConfirmContinuousSegmentsDepth);
            }
        }

        /// <summary>
        /// Every segment added here is also registered with AddChild, and SelectedSegmentsClear
        /// calls RemoveChild for each one, so the two methods must stay paired.
        /// </summary>
        private void SelectedSegmentsAdd(SegmentDisplayModel segment) {
            SelectedSegments.Add(segment);
            AddChild(segment);
        }

        private void SelectedSegmentsClear() {
            // Removes from the front until the collection is empty, rather than enumerating it,
            // because the collection changes inside the loop.
            while (SelectedSegments.Count > 0) {
                var segment = SelectedSegments.First();
                RemoveChild(segment);
                SelectedSegments.Remove(segment);
            }
        }

        /// <summary>
        /// Set once by Initialize; later navigation changes do not update them.
        /// </summary>
        public string _boreholeId;
        public string _projectId;

        private bool _initialized = false;
        /// <summary>
        /// Only the first call has any effect. It captures the borehole and project ids from
        /// navigation, so Update reads the same borehole for this view model's whole lifetime.
        /// </summary>
        public void Initialize(AppState appState) {
            if (!_initialized) {
                _initialized = true;
                _boreholeId = appState.NavigationState.BoreholeId;
                _projectId = appState.NavigationState.ProjectId;
            }
        }

        /// <summary>
        /// Each call re-reads the borehole's state, but nothing is rebuilt unless one of the two
        /// DidChange checks reports a change.
        /// </summary>
        protected override void Update(AppState appState) {
            Initialize(appState);
            var borehole = appState.SegmentDepthEditingState.GetBoreholeSegmentState(_boreholeId);
            // Update when the selected segments change
            if (DidChange(borehole.SelectedSegments.LastUpdated("SelectedSegmentsSidePanelViewModel.SegmentDepthEditingState"))
                // Or when the editing lock changes
                || DidChange(borehole.SegmentEditingLockLastUpdated, "SelectedSegmentsSidePanelViewModel.SegmentEditingLockLastUpdated")
                ) {
                //Clear any exisiting segments
                SelectedSegmentsClear();

                // boxId starts as the first selection's box and becomes null as soon as any
                // selection lies in another box. A non-null value after the loop therefore means
                // all selections share one box.
                string boxId = null;
                var selectedSegmentList = borehole.SelectedSegments.Object;
                if (selectedSegmentList.Count > 0) {
                    boxId = selectedSegmentList[0].BoxId;
                }

                SegmentDisplayModel lastSegment = null;

                // Sorting by StartDepth + EndDepth orders the segments by midpoint. Example: [0,
                // 2] sums to 2 and [1, 1.5] to 2.5, so [0, 2] comes first. SetContinuousSegments
                // relies on this order to find its first and last segment.
                foreach (SelectedSegment selection in selectedSegmentList.OrderBy(x => x.Segment.StartDepth + x.Segment.EndDepth)) {
                    var box = appState.GetBoxState(selection.ProjectId, selection.BoreholeId, selection.BoxId);
                    // Each display model receives the previous one in its constructor and is set
                    // as that one's NextSegment, which links the models both ways in depth order.
                    SegmentDisplayModel segment = new SegmentDisplayModel(selection.ProjectId, selection.BoreholeId, box,
                        selection.Segment, lastSegment, _store);
                    // Link the segments together
                    if (lastSegment != null) {
                        lastSegment.NextSegment = segment;
                    }
                    SelectedSegmentsAdd(segment);
                    if (boxId != selection.BoxId) {
                        boxId = null;
                    }
                    lastSegment = segment;
                }
                RaisePropertyChanged(() => SelectedSegments);

                // Lock state is read before CanCombineSegments, which depends on it.
                IsBoreholeUnlocked = borehole.BoreholeLock.IsUnlocked();
                var selectedSegments = SelectedSegments.Select(x => x.Segment).ToList();
                // Combining needs an unlocked borehole, a selection that CanCombine accepts, and a
                // single shared box.
                CanCombineSegments = IsBoreholeUnlocked && selectedSegments.CanCombine() && boxId != null;
                SetContinuousSegments(selectedSegments, borehole);

                // The depth point is refreshed in the same pass, so HasDepthPoint and DepthValue
                // are raised only after it is stored.
                var point = borehole.SelectedSegmentDeptPoint.Object;
                _depthPoint = point;
                RaisePropertyChanged(() => HasDepthPoint);
                RaisePropertyChanged(() => DepthValue);
            }
        }

        /// <summary>
        /// Fills the two depth fields from the first segment's ActualStartDepth and the last
        /// segment's ActualEndDepth. When the selection is not continuous, the fields keep their
        /// previous text.
        /// </summary>
        private void SetContinuousSegments(List<IEditableSegment> selectedSegments, BoreholeSegmentState borehole) {
            HasContinuousSegments = selectedSegments.IsContinuousSegments(borehole);
            if (HasContinuousSegments) {
                ContinuousSegmentsStartDepth = selectedSegments.First().ActualStartDepth.ToString();
                ContinuousSegmentsEndDepth = selectedSegments.Last().ActualEndDepth.ToString();
            }
        }
    }
}
