/*
 * Wraps one borehole's state as a bindable item for a project view, built around a set of
 * per-product data objects created from the same BoreholeState. The constructor copies the
 * identity fields and creates twelve data objects. It links several of them through BaseDependency
 * and then runs the change handlers once so the initial values are filled. Afterward, callers push
 * updates through the Handle methods, each of which asks the matching data objects to Update and
 * then raises a change for the property holding them. OnResume refreshes all twelve and
 * re-notifies every property, and AllSensors passes one list reference to four of the data
 * objects.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using IXTADOR.Shared.Services.Quality;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.Masking.QualityAssurance;
using Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Linq;
using IXTADOR.Shared.Services;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels
{
    /// <summary>
    /// Every setter compares with the stored value first and returns early, so bindings only hear
    /// about actual changes.
    /// </summary>
    public class BoreholeDisplayModel : MvxNotifyPropertyChanged
    {
        #region Fields

        private BoreholeState _borehole;
        private string _grouping;
        private string _name;
        private BoxMaskData _boxMaskData;
        private CoreMaskData _coreMaskData;
        private BoxData _boxData;
        private MineralMapsData _mineralMapsData;
        private InterpretationReadyData _interpretationReadyData;
        private InterpretationEditedData _interpretationEditedData;
        private InterpretationCompletedData _interpretationCompletedData;
        private DepthSegmentData _depthSegmentData;
        private DepthPointData _depthPointData;
        private DepthData _depthData;
        private ReportData _reportData;
        private ProductStatusData _productStatusData;
        private DateTimeOffset? _captureDate;
        private DateTime _lastFetchDate;
        private string _boreholeId;
        private bool _hasProducts;
        private int _count;
        private DateTime _date;
        private string _filterInfo;
        /// <summary>
        /// Starts as an empty list rather than null, so readers of AllSensors get a list even
        /// before anything assigns one.
        /// </summary>
        private List<ISensorTitle> _allSensors = new List<ISensorTitle>();

        #endregion

        public BoreholeState Borehole
        {
            get { return _borehole; }
            set
            {
                if (Equals(_borehole, value))
                {
                    return;
                }
                _borehole = value;
                RaisePropertyChanged(() => Borehole);
            }
        }

        public string Grouping
        {
            get
            {
                return _grouping;
            }
            private set
            {
                // Ordinal comparison, so a change in letter case alone counts as a new value and
                // raises a notification.
                if (string.Equals(_grouping, value, StringComparison.Ordinal))
                {
                    return;
                }
                _grouping = value;
                RaisePropertyChanged(() => Grouping);
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public BoxMaskData BoxMaskData
        {
            get { return _boxMaskData; }
            private set
            {
                if (Equals(_boxMaskData, value))
                {
                    return;
                }
                _boxMaskData = value;
                RaisePropertyChanged(() => BoxMaskData);
            }
        }

        public CoreMaskData CoreMaskData
        {
            get { return _coreMaskData; }
            private set
            {
                if (Equals(_coreMaskData, value))
                {
                    return;
                }
                _coreMaskData = value;
                RaisePropertyChanged(() => CoreMaskData);
            }
        }

        public BoxData BoxData
        {
            get { return _boxData; }
            private set
            {
                if (Equals(_boxData, value))
                {
                    return;
                }
                _boxData = value;
                RaisePropertyChanged(() => BoxData);
            }
        }

        public MineralMapsData MineralMapsData
        {
            get { return _mineralMapsData; }
            private set
            {
                if (Equals(_mineralMapsData, value))
                {
                    return;
                }
                _mineralMapsData = value;
                RaisePropertyChanged(() => MineralMapsData);
            }
        }

        public InterpretationReadyData InterpretationReadyData
        {
            get { return _interpretationReadyData; }
            private set
            {
                if (Equals(_interpretationReadyData, value))
                {
                    return;
                }
                _interpretationReadyData = value;
                RaisePropertyChanged(() => InterpretationReadyData);
            }
        }

        public InterpretationEditedData InterpretationEditedData
        {
            get { return _interpretationEditedData; }
            set
            {
                if (Equals(_interpretationEditedData, value))
                {
                    return;
                }
                _interpretationEditedData = value;
                RaisePropertyChanged(() => InterpretationEditedData);
            }
        }
        
        public InterpretationCompletedData InterpretationCompletedData
        {
            get { return _interpretationCompletedData; }
            private set
            {
                if (Equals(_interpretationCompletedData, value))
                {
                    return;
                }
                _interpretationCompletedData = value;
                RaisePropertyChanged(() => InterpretationCompletedData);
            }
        }

        public DepthSegmentData DepthSegmentData
        {
            get { return _depthSegmentData; }
            private set
            {
                if (Equals(_depthSegmentData, value))
                {
                    return;
                }
                _depthSegmentData = value;
                RaisePropertyChanged(() => DepthSegmentData);
            }
        }

        public DepthPointData DepthPointData
        {
            get { return _depthPointData; }
            private set
            {
                if (Equals(_depthPointData, value))
                {
                    return;
                }
                _depthPointData = value;
                RaisePropertyChanged(() => DepthPointData);
            }
        }

        public DepthData DepthData
        {
            get { return _depthData; }
            private set
            {
                if (Equals(_depthData, value))
                {
                    return;
                }
                _depthData = value;
                RaisePropertyChanged(() => DepthData);
            }
        }

        public ReportData ReportData
        {
            get { return _reportData; }
            private set
            {
                if (Equals(_reportData, value))
                {
                    return;
                }
                _reportData = value;
                RaisePropertyChanged(() => ReportData);
            }
        }

        public ProductStatusData ProductStatusData
        {
            get { return _productStatusData; }
            private set
            {
                if (Equals(_productStatusData, value))
                {
                    return;
                }
                _productStatusData = value;
                RaisePropertyChanged(() => ProductStatusData);
            }
        }

        /// <summary>
        /// Equals on List&lt;T&gt; is reference equality, so assigning the same list instance after
        /// editing it in place is ignored; assign a different list to propagate a change.
        /// </summary>
        public List<ISensorTitle> AllSensors
        {
            get { return _allSensors; }
            set
            {
                if (Equals(_allSensors, value))
                {
                    return;
                }
                // A null assignment becomes a fresh empty list; null still passes the guard above
                // whenever the current list is non-null.
                _allSensors = value ?? new List<ISensorTitle>();
                RaisePropertyChanged(() => AllSensors);
                // The same list reference goes to four data objects, all created in the
                // constructor, so this setter relies on construction having finished.
                MineralMapsData.AllSensors = _allSensors;
                InterpretationReadyData.AllSensors = _allSensors;
                InterpretationEditedData.AllSensors = _allSensors;
                InterpretationCompletedData.AllSensors = _allSensors;

                RaisePropertyChanged(() => AllSensors);
            }
        }

        public DateTimeOffset? CaptureDate
        {
            get { return _captureDate; }
            set
            {
                // Nullable comparison: null equals null and never equals a value, so clearing the
                // date raises a change only once.
                if (_captureDate == value)
                {
                    return;
                }
                _captureDate = value;
                RaisePropertyChanged(() => CaptureDate);
            }
        }

        public DateTime LastFetchDate
        {
            get { return _lastFetchDate; }
            set
            {
                if (Equals(_lastFetchDate, value))
                {
                    return;
                }
                _lastFetchDate = value;
                RaisePropertyChanged(() => LastFetchDate);
            }
        }

        /// <summary>
        /// Holds the borehole identifier copied from BoreholeState._id, compared ordinally like the
        /// other string properties.
        /// </summary>
        public string _id
        {
            get { return _boreholeId; }
            set
            {
                if (string.Equals(_boreholeId, value, StringComparison.Ordinal))
                {
                    return;
                }
                _boreholeId = value;
                RaisePropertyChanged(() => _id);
            }
        }

        public bool HasProducts
        {
            get { return _hasProducts; }
            set
            {
                if (_hasProducts == value)
                {
                    return;
                }
                _hasProducts = value;
                RaisePropertyChanged(() => HasProducts);
            }
        }

        public int Count
        {
            get { return _count; }
            set
            {
                if (_count == value)
                {
                    return;
                }
                _count = value;
                // ProductDescription is computed from Count and has no setter of its own, so it
                // must be notified here whenever Count changes.
                RaisePropertyChanged(() => ProductDescription);
                RaisePropertyChanged(() => Count);
            }
        }

        public DateTime Date
        {
            get { return _date; }
            set
            {
                if (Equals(_date, value))
                {
                    return;
                }
                _date = value;
                // DateDescription is derived from Date, so it is notified alongside it for the
                // same reason.
                RaisePropertyChanged(() => DateDescription);
                RaisePropertyChanged(() => Date);
            }
        }

        public string ProductDescription => $"{Count} products";
        /// <summary>
        /// Takes the text before the first space of the culture-dependent DateTime string, which is
        /// the date part under formats that put the date first and separate the time with a space.
        /// </summary>
        public string DateDescription => "Updated " + Date.ToString().Split(' ')[0];

        public string FilterInfo
        {
            get { return _filterInfo; }
            set
            {
                if (string.Equals(_filterInfo, value, StringComparison.Ordinal))
                {
                    return;
                }
                _filterInfo = value;
                RaisePropertyChanged(() => FilterInfo);
            }
        }
        
        /// <summary>
        /// Order matters: Name must be set before Grouping, and every data object must exist before
        /// the BaseDependency links and the handlers below touch them.
        /// </summary>
        public BoreholeDisplayModel(AppState state, ProjectState projectState, BoreholeState borehole)
        {
            _id = borehole._id;
            Name = borehole.Name;
            Borehole = borehole;
            HasProducts = borehole.HasProducts;
            LastFetchDate = borehole.LastFetchDate;

            // Name must be non-null and at least one character long here; for a name "bh-07" the
            // group key is "B".
            Grouping = Name.Substring(0, 1).ToUpperInvariant();

            // Looks up this borehole's QA/QC state by project id and borehole id; it is applied at
            // the end, once the mask data objects exist and are linked.
            var boxQAQCState = QualityAssuranceStateSelectors.GetBoreholeQAQCState(state.MaskingState.QualityAssurance, projectState._id, borehole._id);
            BoxData = new BoxData(borehole);
            BoxMaskData = new BoxMaskData(borehole);
            CoreMaskData = new CoreMaskData(state, projectState, borehole);
            DepthSegmentData = new DepthSegmentData(borehole);
            InterpretationReadyData = new InterpretationReadyData(borehole);
            InterpretationEditedData = new InterpretationEditedData(borehole);
            InterpretationCompletedData = new InterpretationCompletedData(borehole);
            MineralMapsData = new MineralMapsData(borehole);
            DepthPointData = new DepthPointData(borehole);
            DepthData = new DepthData(borehole);
            ReportData = new ReportData(borehole);
            ProductStatusData = new ProductStatusData(borehole);

            // Each line sets one object's BaseDependency to another, forming two chains that meet
            // at CoreMaskData: BoxData, BoxMaskData, CoreMaskData, DepthSegmentData, and
            // separately CoreMaskData, InterpretationEditedData, InterpretationCompletedData,
            // MineralMapsData. InterpretationReadyData, DepthPointData, DepthData, ReportData and
            // ProductStatusData get none here.
            BoxMaskData.BaseDependency = BoxData;
            CoreMaskData.BaseDependency = BoxMaskData;
            DepthSegmentData.BaseDependency = CoreMaskData;
            InterpretationEditedData.BaseDependency = CoreMaskData;
            InterpretationCompletedData.BaseDependency = InterpretationEditedData;
            MineralMapsData.BaseDependency = InterpretationCompletedData;
            // Set properties.
            HandleCaptureDateChanged();
            HandleBoxQAQCChanged(boxQAQCState);
            HandleBoreholeSpectralClassificationChanged();
            HandleBoreholeQaqcStateChanged();
        }

        /// <summary>
        /// Both mask objects are updated in place, so the property values keep the same references
        /// and their setters' guards would never fire; the explicit notifications below make the
        /// view re-read them.
        /// </summary>
        public void HandleBoxQAQCChanged(Dictionary<string, BoxQAQCMetaDataDto> boreholeQAQCState)
        {
            BoxMaskData.HandleBoxQAQCChanged(boreholeQAQCState);
            CoreMaskData.HandleBoxQAQCChanged(boreholeQAQCState);

            // Notify View of changes
            RaisePropertyChanged(() => BoxMaskData);
            RaisePropertyChanged(() => CoreMaskData);
        }
        
        public void GroupingOff()
        {
            // Setting null raises one change; calling GroupingOff again does nothing because the
            // value is already null.
            Grouping = null;
        }

        public void GroupingOn()
        {
            // Same key as the constructor computes, so the same non-empty Name precondition holds.
            Grouping = Name.Substring(0, 1).ToUpperInvariant();
        }

        /// <summary>
        /// A null, empty or whitespace filter matches every borehole; otherwise it is a
        /// case-insensitive substring test, so "bh" matches "BH-12". Name must be non-null once a
        /// filter is given.
        /// </summary>
        public bool Matches(string filterText)
        {
            if (string.IsNullOrWhiteSpace(filterText))
            {
                return true;
            }

            return Name.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0;
        }
        
        public void HandleCaptureDateChanged()
        {
            // Both ends of the capture range must be present; if either is missing, CaptureDate
            // keeps its previous value and BoxData is not asked to update its capture dates.
            if (Borehole.CaptureDetails?.CaptureDates == null || !Borehole.CaptureDetails.CaptureDates.Latest.HasValue || !Borehole.CaptureDetails.CaptureDates.Oldest.HasValue)
            {
                return;
            }
            // The oldest capture date, not the latest, becomes the borehole's capture date.
            CaptureDate = Borehole.CaptureDetails.CaptureDates.Oldest;
            BoxData.UpdateCaptureDates();
        }

        public void HandleBoreholeSpectralClassificationChanged()
        {
            // Refreshes only when the classification mappings object exists; otherwise both
            // interpretation objects keep their current content.
            if (Borehole.SpectralClassification?.ClassificationMappings?.Object != null)
            {
                InterpretationReadyData.Update();
                RaisePropertyChanged(() => InterpretationReadyData);
                InterpretationEditedData.Update();
                RaisePropertyChanged(() => InterpretationEditedData);
            }
        }

        public void HandleBoreholeQaqcStateChanged()
        {
            // The three checks are independent, so one state change may refresh any combination of
            // the three objects: DepthPointData needs only the QA/QC object, while the other two
            // need a specific part of it.
            if (Borehole.QaqcState?.Object?.DepthSegmentEditing != null)
            {
                DepthSegmentData.Update();
                RaisePropertyChanged(() => DepthSegmentData);
            }
            if (Borehole.QaqcState?.Object != null)
            {
                DepthPointData.Update();
                RaisePropertyChanged(() => DepthPointData);
            }
            // Comparing with true treats a null SpectralClassification like an empty one, so
            // InterpretationCompletedData refreshes only when at least one entry exists.
            if (Borehole.QaqcState?.Object?.SpectralClassification?.Any() == true)
            {
                InterpretationCompletedData.Update();
                RaisePropertyChanged(() => InterpretationCompletedData);
            }
        }

        /// <summary>
        /// Unlike the handlers above, this one and the report and product status handlers update
        /// with no check on the borehole state.
        /// </summary>
        internal void HandleMineralMapAvailabilityChanged()
        {
            MineralMapsData.Update();
            RaisePropertyChanged(() => MineralMapsData);
        }

        internal void HandleReportAvailabilityChanged()
        {
            ReportData.Update();
            RaisePropertyChanged(() => ReportData);
        }

        /// <summary>
        /// Forwards OnResume to all twelve data objects before notifying, so bindings re-read
        /// values that are already refreshed.
        /// </summary>
        public void OnResume()
        {
            BoxMaskData.OnResume();
            CoreMaskData.OnResume();
            BoxData.OnResume();
            MineralMapsData.OnResume();
            InterpretationReadyData.OnResume();
            InterpretationEditedData.OnResume();
            InterpretationCompletedData.OnResume();
            DepthSegmentData.OnResume();
            DepthPointData.OnResume();
            DepthData.OnResume();
            ReportData.OnResume();
            ProductStatusData.OnResume();
            // MvvmCross raises a change for every property at once, which also covers the derived
            // ProductDescription and DateDescription.
            RaiseAllPropertiesChanged();
       }

        internal void HandleProductStatusChanged()
        {
            ProductStatusData.Update();
            RaisePropertyChanged(() => ProductStatusData);
        }
    }
}
