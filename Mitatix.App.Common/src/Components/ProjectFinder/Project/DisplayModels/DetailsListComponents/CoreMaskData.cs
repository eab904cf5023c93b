/*
 * Tracks core mask progress for a borehole against its box count, and flags boxes whose box mask
 * is newer than their core mask. Unlike BoxMaskData, it reads its own QA state. The constructor
 * and OnResume both fetch the borehole's dictionary from the app's masking quality assurance state
 * and pass it to HandleBoxQAQCChanged. That method counts entries marked coreMaskQAQC, records
 * core mask dates, runs the box-mask-versus-core-mask check, and raises the change notifications.
 * Setters ignore unchanged values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Parsing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.UserControls.Interfaces.Dependencies;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.Quality;
using Mitatix.App.Common.Components.Masking.QualityAssurance;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents
{
    public class CoreMaskData : IFractionData,
        INotifyPropertyChanged, 
        INewerDependencyNotifier<BoxMaskData>, INewerBaseDependency
    {
        CaptureDates _captureDates;

        public string? Name { get; } = "Core Mask";
        public event PropertyChangedEventHandler PropertyChanged;
        public int Numerator { get { return CoreMaskCount; } }
        public int? Denominator
        {
            // Null when the borehole has no boxes, so no denominator is shown.
            get { return BoxCount > 0 ? BoxCount : default(int?);
            }
        }
        private int _coreMaskCount;
        private string _newerDependencyWarning;
        private bool _isBaseNewer;
        private BoxMaskData _baseDependency;

        public CaptureDates CaptureDates
        {
            get => _captureDates;
            set { if (Equals(_captureDates, value)) return; _captureDates = value; OnPropertyChanged(); }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The state and project fields are assigned before the QA lookup because the lookup reads
        /// both. Construction therefore already holds current counts and warnings.
        /// </summary>
        public CoreMaskData(AppState state, ProjectState project, BoreholeState borehole)
        {
            _ = borehole ?? throw new ArgumentNullException(nameof(borehole));
            _state = state;
            _projectState = project;
            Borehole = borehole;
            
            // When QualityAssurance is null, the dictionary is null and HandleBoxQAQCChanged
            // changes nothing.
            var boxQaQcDictionary = _state.MaskingState.QualityAssurance?.GetBoreholeQAQCState(_projectState._id,Borehole._id);
            HandleBoxQAQCChanged(boxQaQcDictionary);
        }
        private AppState _state { get; }
        private ProjectState _projectState { get; }
        
        /// <summary>
        /// A helper object to get information about all the boxes in the borehole
        /// </summary>
        public BoreholeState Borehole { get; }
        
        /// <summary>
        /// The number of boxes in this borehole
        /// </summary>
        public int BoxCount
        {
            get
            {
                // Falls back from the stored count to the box list's size, then to zero.
                return Borehole.BoxCount
                       ?? Borehole.Boxes?.Count
                       ?? 0;
            }
        }
        
        /// <summary>
        /// The amount of boxes that have their core masks done
        /// </summary>
        public int CoreMaskCount
        {
            get => _coreMaskCount;
            set
            {
                if (_coreMaskCount == value) return;
                _coreMaskCount = value;
                OnPropertyChanged(nameof(Numerator));
                OnPropertyChanged(nameof(SortBy)); // HACK, to force shouldShowBoreHolePoNumber to recalculate
                OnPropertyChanged(nameof(CoreMaskCount));
            }
        }

        /// <summary>
        /// For the "should I show the PO here" logic to work...
        /// </summary>
        public float SortBy
        {
            get
            {
                // With no boxes, the raw count is the sort key.
                if (BoxCount <= 0)
                    return CoreMaskCount;
                
                
                // Same scheme as BoxMaskData. For example, 2 of 5 gives 0.400002, and the small
                // count term ranks larger counts higher among equal ratios.
                return CoreMaskCount / (float)BoxCount
                + CoreMaskCount * 0.000001f;
            }
        }
        
        public string? NewerDependencyWarning
        {
            get => _newerDependencyWarning;
            // Unlike BoxMaskData, this setter is public, so outside code can replace the warning
            // text.
            set
            {
                if (string.Equals(_newerDependencyWarning, value)) return;
                _newerDependencyWarning = value;
                OnPropertyChanged();
            }
        }
        public bool IsBaseNewer
        {
            get => _isBaseNewer;
            set
            {
                if (_isBaseNewer == value) return;
                _isBaseNewer = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// The holder of the Dependency / newerDependency logic
        /// </summary>
        public BoxMaskData BaseDependency
        {
            get => _baseDependency;
            set
            {
                if (Equals(_baseDependency, value)) return;
                _baseDependency = value;
                // Notifies under the explicit interface member's full name so IDependent bindings
                // update too.
                OnPropertyChanged("Mitatix.App.Common.UserControls.Interfaces.Dependencies.IDependent.BaseDependency");
                OnPropertyChanged();
            }
        }
        
        IBaseDependency? IDependent.BaseDependency => BaseDependency;
        
        /// <summary>
        /// A null dictionary leaves all state unchanged.
        /// </summary>
        public void HandleBoxQAQCChanged(Dictionary<string, BoxQAQCMetaDataDto>? boxesQAQCState)
        {
            if (boxesQAQCState == null) return;
            IEnumerable<BoxQAQCMetaDataDto> coreCaptured = boxesQAQCState.Values.Where(x => x.coreMaskQAQC == true);
            CoreMaskCount = coreCaptured.Count();
            CaptureDates = boxesQAQCState.Values.ToList().GetCoreMaskQAQCDates();
            // Runs whether or not capture details exist, since the check uses only the QA
            // metadata.
            UpdateDependencyCheck(coreCaptured);
            OnPropertyChanged(nameof(Numerator));
            OnPropertyChanged(nameof(Denominator));
            OnPropertyChanged(nameof(CaptureDates));
            // Raised again even when their setters skipped an unchanged value, so listeners always
            // re-read them after an update.
            OnPropertyChanged(nameof(IsBaseNewer));
            OnPropertyChanged(nameof(NewerDependencyWarning));
        }
        
        private void UpdateDependencyCheck(IEnumerable<BoxQAQCMetaDataDto> coreMasked)
        {
            IEnumerable<BoxQAQCMetaDataDto> newerBoxMasks = coreMasked.GetNewerBoxMasksThanCoreMasks();
            if (newerBoxMasks.Any())
            {
                IsBaseNewer = true;
                NewerDependencyWarning = GetNewerDependencyWarning(newerBoxMasks,Borehole);
            }
            else
            {
                IsBaseNewer = false;
                NewerDependencyWarning = null;
            }
        }
        /// <summary>
        /// Lists each flagged box with its core mask date and box mask date. Unknown boxes add the
        /// closing note about loading the borehole.
        /// </summary>
        private static string GetNewerDependencyWarning(IEnumerable<BoxQAQCMetaDataDto> newerBoxMasks, BoreholeState boreholeState)
        {
            var warningString = "There are box masks that are newer than their core masks:";
            var missingBoxes = false;
            foreach (var coreMasked in newerBoxMasks)
            {
                var boxId = coreMasked._id;
                // Entries with no sensor reporting a newer box mask are skipped. If every entry is
                // skipped, only the heading line is returned.
                var sensor = coreMasked.sensor?.FirstOrDefault(s => s.IsBoxMaskNewerThanCoreMask());
                if (sensor == null) 
                    continue;
                string? boxName = boreholeState.GetBoxName(boxId);
                if (boxName != null)
                    boxName = "Box " + boxName;
                else
                {
                    boxName = "Unknown Box";
                    missingBoxes = true;
                }
                // Timestamps are Unix milliseconds, shown in the current culture's short date
                // form, or "Unknown" when missing.
                var coreMaskDate = sensor.coreMaskCompletedModifiedDate.HasValue ? UnixDateTimeConverter.FromUnixTimeMilliseconds(sensor.coreMaskCompletedModifiedDate).Value.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern) : "Unknown";
                var boxMaskDate = sensor.boxMaskQAQCModifiedDate.HasValue ? UnixDateTimeConverter.FromUnixTimeMilliseconds(sensor.boxMaskQAQCModifiedDate).Value.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern) : "Unknown";
                warningString +=
                    $"{System.Environment.NewLine} - {boxName} (Box ID: {boxId}) Core Mask Date: {coreMaskDate}, Box Mask Date: {boxMaskDate}";
            }
            if (missingBoxes)
            {
                warningString +=
                    $"{System.Environment.NewLine}Note: Some boxes could not be found in the borehole state. Please load the borehole and try again.";
            }
            return warningString;
        }

        /// <summary>
        /// Re-reads the QA state from app state and reprocesses it, so counts and warnings reflect
        /// changes made while the view was away.
        /// </summary>
        public void OnResume()
        {
            var boxQaQcDictionary = _state.MaskingState.QualityAssurance?.GetBoreholeQAQCState(_projectState._id,Borehole._id);
            HandleBoxQAQCChanged(boxQaQcDictionary);
        }
    }
}
