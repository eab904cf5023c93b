/*
 * Backs one segment row in the depth editor. Depths are held as text the user edits; that text is
 * compared with the segment's own depths to tell which fields changed, and GetPropertiesToUpdate
 * turns the changes into update actions. Neighbouring rows are linked through PreviousSegment and
 * NextSegment, so moving a shared boundary moves both sides. Store updates run Init once to set
 * the lock and delete state, then refresh the borehole pixel-size statistics whenever the
 * borehole's segment-list timestamp changes. Deletion is dispatched as an action rather than
 * applied here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public partial class SegmentDisplayModel : MvxComponent<AppState>
    {

        private bool _isBoreholeUnlocked;
        private SegmentDisplayModel _previousSegment;
        private SegmentDisplayModel _nextSegment;
        private bool _canDelete;
        private string _startDepth;
        private string _endDepth;
        private bool _isCore;
        /// <summary>
        /// Set by the first Init call so that later store updates skip it; lock and delete state
        /// are read only once.
        /// </summary>
        private bool _init;
        private double _boreholeStandardDeviationPixelSize;
        private double _boreholeAveragePixelSize;

        public IEditableSegment Segment { get; }
        public string Id => Segment._id;
        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string BoxId { get; }

        public bool IsBoreholeUnlocked
        {
            get => _isBoreholeUnlocked;
            set
            {
                if (_isBoreholeUnlocked == value) return;
                _isBoreholeUnlocked = value;
                RaisePropertyChanged(() => IsBoreholeUnlocked);
            }
        }

        public SegmentDisplayModel PreviousSegment
        {
            get => _previousSegment;
            set
            {
                if (Equals(_previousSegment, value)) return;
                _previousSegment = value;
                RaisePropertyChanged(() => PreviousSegment);
            }
        }

        public SegmentDisplayModel NextSegment
        {
            get => _nextSegment;
            set
            {
                if (Equals(_nextSegment, value))
                    return;
                _nextSegment = value;
                RaisePropertyChanged(() => NextSegment);
            }
        }

        /// <summary>
        /// Depths are written with up to five decimals in the current culture, e.g. 12.3456789
        /// becomes 12.34568 and 10.0 becomes 10; the CanConfirm checks use the same format, so an
        /// untouched field reads as unchanged.
        /// </summary>
        public SegmentDisplayModel(string projectid, string boreholeId, BoxState box, IEditableSegment segment, SegmentDisplayModel previousSegment, IStore<AppState> store) :
            base(store)
        {
            Segment = segment;
            ProjectId = projectid;
            BoreholeId = boreholeId;
            BoxId = box._id;
            BoxRotation = box.Rotation;

            _isCore = !segment.IsExcluded;
            PreviousSegment = previousSegment;
            _startDepth = segment.ActualStartDepth.ToString("0.#####");
            _endDepth = segment.ActualEndDepth.ToString("0.#####");
        }

        public int BoxRotation { get; }

        /// <summary>
        /// Each read builds a new command around DeleteCommandHandler.
        /// </summary>
        public ICommand DeleteCommand => new MvxCommand(DeleteCommandHandler);

        public void DeleteCommandHandler()
        {
            Dispatch(new DeleteSegmentAction(ProjectId, BoreholeId, BoxId, Id));
        }

        public bool CanDelete
        {
            get => _canDelete;
            private set
            {
                if (_canDelete == value) return;
                _canDelete = value;
                RaisePropertyChanged(() => CanDelete);
            }
        }

        /// <summary>
        /// Produces one action per changed field; depth text that does not parse is skipped, so
        /// typing abc into the start depth yields no start action while other changes still go
        /// through.
        /// </summary>
        public IEnumerable<ISelectedSegmentsPropertiesAction> GetPropertiesToUpdate()
        {
            List<ISelectedSegmentsPropertiesAction> actions = new List<ISelectedSegmentsPropertiesAction>();

            if (CanConfirmStartDepthCommand && TryParse(_startDepth, out var sd))
                actions.Add(SelectedSegmentsPropertyAction<double>.UpdateStartDepth(Segment, sd));

            if (CanConfirmEndDepthCommand && TryParse(_endDepth, out var ed))
                actions.Add(SelectedSegmentsPropertyAction<double>.UpdateEndDepth(Segment, ed));

            if (CanConfirmIsCoreCommand)
                actions.Add(SelectedSegmentsPropertyAction<bool>.UpdateIsExcluded(Segment, !_isCore));

            return actions;
        }

        /// <summary>
        /// IsCore is the inverse of IsExcluded, so equality means the toggle disagrees with the
        /// segment: with IsExcluded false, an untouched _isCore of true gives false, and clearing
        /// it gives true.
        /// </summary>
        public bool CanConfirmIsCoreCommand => _isCore == Segment.IsExcluded;

        /// <summary>
        /// Changed when the depth text differs from the segment's depth, written as in the constructor.
        /// </summary>
        public bool CanConfirmStartDepthCommand => _startDepth != Segment.ActualStartDepth.ToString("0.#####");

        /// <summary>
        /// Compared as text, so typing 10.50 for a depth of 10.5 counts as a change.
        /// </summary>
        public bool CanConfirmEndDepthCommand => _endDepth != Segment.ActualEndDepth.ToString("0.#####");

        public string StartDepth
        {
            get => _startDepth;
            set
            {
                if (string.Equals(_startDepth, value, StringComparison.Ordinal)) return;

                // Only a boundary shared as identical text is dragged along: if the previous end
                // reads 12.5 like this start, setting 13 moves both; with a gap between them, only
                // this side changes. The check must run before _startDepth is overwritten.
                if (PreviousSegment != null && PreviousSegment.EndDepth == _startDepth)
                    PreviousSegment.UpdateEndDepth(value);

                UpdateStartDepth(value);

                RaisePropertyChanged(() => CanConfirmStartDepthCommand);
                RaisePropertyChanged(() => SegmentLength);
                RaisePropertyChanged(() => StartDepth);
            }
        }

        /// <summary>
        /// Sets the text without touching neighbours, so a neighbour calling it cannot bounce the
        /// change back.
        /// </summary>
        public void UpdateStartDepth(string value)
        {
            _startDepth = value;
            RaisePropertyChanged(() => CanConfirmStartDepthCommand);
            RaisePropertyChanged(() => SegmentLength);
            RaisePropertyChanged(() => StartDepth);
        }

        public string EndDepth
        {
            get => _endDepth;
            set
            {
                if (string.Equals(_endDepth, value, StringComparison.Ordinal)) return;

                // Mirrors the start-depth link, using the next segment's start.
                if (NextSegment != null && NextSegment.StartDepth == _endDepth)
                    NextSegment.UpdateStartDepth(value);

                UpdateEndDepth(value);

                RaisePropertyChanged(() => CanConfirmEndDepthCommand);
                RaisePropertyChanged(() => SegmentLength);
                RaisePropertyChanged(() => EndDepth);
            }
        }

        public void UpdateEndDepth(string value)
        {
            _endDepth = value;
            RaisePropertyChanged(() => EndDepth);
            RaisePropertyChanged(() => CanConfirmEndDepthCommand);
            RaisePropertyChanged(() => SegmentLength);
        }

        public bool IsCore
        {
            get => _isCore;
            set
            {
                if (_isCore == value) return;

                _isCore = value;
                RaisePropertyChanged(() => IsCore);
                RaisePropertyChanged(() => CanConfirmIsCoreCommand);
            }
        }

        /// <summary>
        /// Sets CanDelete to true when the box exists, the borehole is unlocked and the segment has
        /// an Encapsulated error or a ZeroArea warning; nothing here sets it back to false.
        /// </summary>
        private void Init(AppState appState)
        {
            if (_init)
                return;
            _init = true;

            var box = appState.SegmentDepthEditingState.GetBoxWithId(BoreholeId, BoxId);
            var boreholeSegmentState = appState.SegmentDepthEditingState.GetBoreholeSegmentState(BoreholeId);
            IsBoreholeUnlocked = boreholeSegmentState.BoreholeLock.IsUnlocked();
            if (box != null && IsBoreholeUnlocked)
                if (Segment.Errors.ContainsKey(SegmentError.Encapsulated) || Segment.Warnings.ContainsKey(SegmentWarning.ZeroArea))
                    CanDelete = true;
        }

        protected override void Update(AppState appState)
        {
            Init(appState);
            var boreholeSegmentState = appState.SegmentDepthEditingState.GetBoreholeSegmentState(BoreholeId);
            // Statistics are recomputed only when the borehole's segment timestamp moves, tracked
            // by DidChange under a fixed key.
            if (DidChange(boreholeSegmentState.EditableSegmentsLastUpdated, "SegmentDisplayModel.SegmentDepthEditingState"))
            {
                _boreholeStandardDeviationPixelSize = boreholeSegmentState.GetStandardDeviationSegmentPixelSize();
                _boreholeAveragePixelSize = boreholeSegmentState.GetAverageSegmentPixelSize();

                RaisePropertyChanged(() => CanConfirmEndDepthCommand);
                RaisePropertyChanged(() => CanConfirmStartDepthCommand);
                RaisePropertyChanged(() => PixelSize);
                RaisePropertyChanged(() => StandardDeviationPixelSize);
            }
        }

        public string Name => Segment.Name;
        public IHaveColour Colour => Segment.Colour;
        public double PixelSize => Segment.PixelSizeMm;

        /// <summary>
        /// Uses the absolute difference, so reversed depths still give a positive length: start 12
        /// and end 10.5 give 1.5. Returns null when either text fails to parse.
        /// </summary>
        public double? SegmentLength
        {
            get
            {
                if (TryParse(StartDepth, out var start) && TryParse(EndDepth, out var end))
                    return Math.Abs(end - start);
                return null;
            }
        }

        /// <summary>
        /// Gives how many standard deviations this segment's pixel size sits from the borehole
        /// mean: 0.12 against a mean of 0.10 and a deviation of 0.01 gives 2.0.
        /// </summary>
        public double StandardDeviationPixelSize => (Segment.PixelSizeMm - _boreholeAveragePixelSize) / _boreholeStandardDeviationPixelSize;

        /// <summary>
        /// Commas become dots before parsing with the invariant culture, so 12,5 and 12.5 both give
        /// 12.5; null gives false with value 0.
        /// </summary>
        public static bool TryParse(string str, out double value)
        {
            value = 0;

            if (str == null)
                return false;

            str = str.Replace(',', '.');

            return double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        }
    }
}
