/*
 * Tracks box mask progress for one borehole as a fraction of its boxes, and flags boxes captured
 * after their box mask was saved. HandleBoxQAQCChanged is the entry point. It counts entries
 * marked boxMaskQAQC, records the QA dates, and compares capture dates through
 * GetNewerBoxCapturedThanBoxMasks when the borehole has capture details. That comparison sets
 * IsBaseNewer and NewerDependencyWarning. Setters skip unchanged values and also raise change
 * events for the computed properties that depend on them, such as Numerator, Denominator and
 * SortBy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using IXTADOR.Shared.Services.General;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.UserControls.Interfaces.Dependencies;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using IXTADOR.Shared.Services.Quality;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents
{
    public class BoxMaskData : IFractionData, INotifyPropertyChanged, INewerDependencyNotifier<BoxData>, INewerBaseDependency
    {
        CaptureDates _captureDates;
        private BoreholeState _borehole;
        private int _boxMaskCount;
        
        private string _newerDependencyWarning;

        private bool _isBaseNewer;
        private BoxData _baseDependency;

        public string? Name { get; } = "Box Mask";
        public event PropertyChangedEventHandler PropertyChanged;
        public int Numerator { get { return BoxMaskCount; } }
        /// <summary>
        /// Null rather than zero when the borehole has no boxes, so the fraction has no denominator
        /// to divide by.
        /// </summary>
        public int? Denominator
        {
            get { return BoxCount > 0 ? BoxCount : default(int?);
            }
        }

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
        /// Only the constructor rejects a null borehole. BoxMaskCount starts at zero until
        /// HandleBoxQAQCChanged is called.
        /// </summary>
        public BoxMaskData(BoreholeState borehole)
        {
            _ = borehole ?? throw new ArgumentNullException(nameof(borehole));
            Borehole = borehole;
        }
        
        /// <summary>
        /// A helper object to get information about all the boxes in the borehole
        /// </summary>
        public BoreholeState Borehole
        {
            get => _borehole;
            set
            {
                if (Equals(_borehole, value)) return;
                _borehole = value;
                OnPropertyChanged(nameof(BoxCount));
                OnPropertyChanged(nameof(Denominator));
                OnPropertyChanged(nameof(SortBy)); // HACK, to force shouldShowBoreHolePoNumber to recalculate
                OnPropertyChanged(nameof(Borehole));
            }
        }
        
        /// <summary>
        /// The number of boxes in this borehole
        /// </summary>
        public int BoxCount
        {
            get
            {
                // Prefers the borehole's stored count, then the size of its box list, then zero.
                return Borehole.BoxCount
                       ?? Borehole.Boxes?.Count
                       ?? 0;
            }
        }
        
        /// <summary>
        /// The amount of boxes that have their box masks done
        /// </summary>
        public int BoxMaskCount
        {
            get => _boxMaskCount;
            set
            {
                if (_boxMaskCount == value) return;
                _boxMaskCount = value;
                OnPropertyChanged(nameof(Numerator));
                OnPropertyChanged(nameof(SortBy)); // HACK, to force shouldShowBoreHolePoNumber to recalculate
                OnPropertyChanged(nameof(BoxMaskCount));
            }
        }

        /// <summary>
        /// For the "should I show the PO here" logic to work...
        /// </summary>
        public float SortBy
        {
            get
            {
                // With no boxes, the raw count is used, so any masked box still sorts above none.
                if (BoxCount <= 0)
                    return BoxMaskCount;
                
                
                // The tiny term breaks ties between equal ratios in favour of the larger count.
                // For example, 3 of 4 gives 0.750003, while 6 of 8 gives 0.750006.
                return BoxMaskCount / (float)BoxCount
                       + BoxMaskCount * 0.000001f;
            }
        }
        
        /// <summary>
        /// The holder of the Dependency / newerDependency logic
        /// </summary>
        public BoxData BaseDependency
        {
            get => _baseDependency;
            set
            {
                if (Equals(_baseDependency, value)) return;
                _baseDependency = value;
                // Also raises the change under the explicit interface member's full name, so
                // listeners watching IDependent.BaseDependency are notified.
                OnPropertyChanged("Mitatix.App.Common.UserControls.Interfaces.Dependencies.IDependent.BaseDependency");
                OnPropertyChanged();
            }
        }
        
        IBaseDependency? IDependent.BaseDependency => BaseDependency;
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
        
        public string? NewerDependencyWarning
        {
            get => _newerDependencyWarning;
            private set
            {
                if (string.Equals(_newerDependencyWarning, value)) return;
                _newerDependencyWarning = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null dictionary leaves every count, date and warning as it was.
        /// </summary>
        public void HandleBoxQAQCChanged(Dictionary<string, BoxQAQCMetaDataDto>? boxesQAQCState)
        {
            if (boxesQAQCState == null) return;
            // The query is deferred. It runs once for Count and again when the dependency check
            // enumerates it.
            IEnumerable<BoxQAQCMetaDataDto> boxMasked = boxesQAQCState.Values.Where(x => x.boxMaskQAQC == true);
            BoxMaskCount = boxMasked.Count();
            CaptureDates = boxesQAQCState.Values.ToList().GetBoxMaskQAQCDates();
            // Without capture details, IsBaseNewer and the warning keep their previous values.
            if (Borehole.CaptureDetails != null)
            {
                UpdateDependencyCheck(boxMasked, Borehole.CaptureDetails.Boxes);   
            }
            // Raised explicitly because Denominator and CaptureDates have no other notification
            // here. The counts' setters only fire when a value changes.
            OnPropertyChanged(nameof(Numerator));
            OnPropertyChanged(nameof(Denominator));
            OnPropertyChanged(nameof(CaptureDates));
        }
        
        private void UpdateDependencyCheck(IEnumerable<BoxQAQCMetaDataDto> boxMasked, List<IXTADOR.Shared.Services.ClientResources.DataTransferObjects.CaptureBox> boxes)
        {
            IEnumerable<BoxMaskAndCaptureDetials> newerBoxCaptured = boxMasked.GetNewerBoxCapturedThanBoxMasks(boxes);
            if (newerBoxCaptured.Any())
            {
                IsBaseNewer = true;
                NewerDependencyWarning = GetNewerDependencyWarning(newerBoxCaptured,Borehole);
            }
            else
            {
                IsBaseNewer = false;
                NewerDependencyWarning = null;
            }
        }
        
        /// <summary>
        /// Builds a multi-line message with one line per flagged box. A box appears as "Box name"
        /// when the borehole knows it. Otherwise it shows "Unknown Box" and a closing note asks the
        /// user to load the borehole.
        /// </summary>
        public static string GetNewerDependencyWarning(IEnumerable<BoxMaskAndCaptureDetials> newerBoxCaptured, BoreholeState boreholeState)
        {
            var warningString = "There are boxes that are newer than their box masks:";
            var missingBoxes = false;
            foreach (var item in newerBoxCaptured)
            {
                var boxId = item.BoxId;
                string? boxName = boreholeState.GetBoxName(boxId);
                if (boxName != null)
                    boxName = "Box " + boxName;
                else
                {
                    boxName = "Unknown Box";
                    missingBoxes = true;
                }
                // Dates use the current culture's short date pattern, or "Unknown" when the
                // timestamp is missing.
                var boxMaskDate = item.BoxMaskModifiedDateTime?.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern) ?? "Unknown";
                var boxCaptureDate = item.BoxCaptureDateTime?.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern) ?? "Unknown";
                warningString +=
                    $"{System.Environment.NewLine} - {boxName} (Box ID: {boxId}) Box Mask Date: {boxMaskDate}, Box Capture Date: {boxCaptureDate}";
            }
            if (missingBoxes)
            {
                warningString +=
                    $"{System.Environment.NewLine}Note: Some boxes could not be found in the borehole state. Please load the borehole and try again.";
            }
            return warningString;
        }
        /// <summary>
        /// Only re-raises Denominator. Counts and warnings are not recomputed until
        /// HandleBoxQAQCChanged runs again.
        /// </summary>
        public void OnResume()
        {
            OnPropertyChanged(nameof(Denominator));
        }
    }
}
