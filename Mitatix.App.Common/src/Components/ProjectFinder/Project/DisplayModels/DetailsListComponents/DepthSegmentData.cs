/*
 * Tracks whether depth-segment editing is complete for a borehole, as a fraction of 0/1 or 1/1,
 * along with the capture-time range of that editing step. Update reads
 * Borehole.QaqcState.Object.DepthSegmentEditing, derives CaptureDates through
 * GetDepthSegmentCaptureDates and sets IsComplete. The constructor and OnResume both run Update.
 * The class also depends on a CoreMaskData base, which it exposes through both the typed
 * BaseDependency and the IDependent view. IsBaseNewer reports the interface's newer-than check for
 * that pair.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.UserControls.Interfaces.Dependencies;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents
{
    public class DepthSegmentData : IFractionData, INotifyPropertyChanged, INewerDependencyNotifier<CoreMaskData>, ICompletionStatus
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int Numerator => IsComplete ? 1 : 0;

        public int? Denominator => 1;

        private CaptureDates _captureDates;

        public CaptureDates CaptureDates
        {
            get { return _captureDates; }
            set
            {
                if (Equals(_captureDates, value)) return;
                _captureDates = value;
                OnPropertyChanged();
            }
        }

        public string Name { get; } = "Depth Segment Editing";


        public DepthSegmentData(BoreholeState borehole)
        {
            // The null check happens before Update runs, since Update reads Borehole.QaqcState
            // without guarding Borehole itself.
            if (borehole == null) throw new ArgumentNullException(nameof(borehole));

            Borehole = borehole;
            Update();
        }


        private BoreholeState _borehole;

        public BoreholeState Borehole
        {
            get { return _borehole; }
            set
            {
                if (Equals(_borehole, value)) return;
                _borehole = value;
                OnPropertyChanged();
            }
        }

        private bool _isComplete;

        public bool IsComplete
        {
            get { return _isComplete; }
            set
            {
                if (_isComplete == value) return;
                _isComplete = value;
                // Numerator and SortBy are both computed from IsComplete, so they are notified
                // along with it.
                OnPropertyChanged(nameof(Numerator));
                OnPropertyChanged(nameof(SortBy));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sensors is always null and SensorCount is fixed at 1. Of the sensor members, only
        /// AllSensors holds a value assigned from outside.
        /// </summary>
        public IEnumerable<ISensorTitle> Sensors => null;

        private IEnumerable<ISensorTitle> _allSensors;

        public IEnumerable<ISensorTitle> AllSensors
        {
            get { return _allSensors; }
            set
            {
                if (Equals(_allSensors, value)) return;
                _allSensors = value;
                OnPropertyChanged();
            }
        }

        public int SensorCount => 1;
        public object SortBy => IsComplete ? 1 : 0;

        public void Update()
        {
            var dp = Borehole.QaqcState?.Object;
            if (dp?.DepthSegmentEditing != null)
            {
                // A missing or non-positive DateModified makes the helper return null.
                // CaptureDates is then cleared, while IsComplete still follows Completed.
                CaptureDates = GetDepthSegmentCaptureDates(dp.DepthSegmentEditing);
                IsComplete = dp.DepthSegmentEditing.Completed;
            }
            else
            {
                IsComplete = false;
                CaptureDates = null;
            }


            // These are re-raised whether or not the values changed, so listeners refresh after
            // every Update or resume.
            OnPropertyChanged(nameof(Numerator));
            OnPropertyChanged(nameof(Denominator));
            OnPropertyChanged(nameof(CaptureDates));
        }

        public void OnResume()
        {
            Update();
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region IDependent / INewerDependencyNotifier

        private CoreMaskData _baseDependency;

        public CoreMaskData BaseDependency
        {
            get { return _baseDependency; }
            set
            {
                if (Equals(_baseDependency, value)) return;
                _baseDependency = value;
                // The fully qualified name of the explicit member is raised too. That way,
                // listeners watching IDependent.BaseDependency are notified as well as those
                // watching this typed property.
                OnPropertyChanged("Mitatix.App.Common.UserControls.Interfaces.Dependencies.IDependent.BaseDependency");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This explicit implementation hands the typed CoreMaskData back as an IBaseDependency.
        /// </summary>
        IBaseDependency IDependent.BaseDependency => BaseDependency;

        /// <summary>
        /// The newer-than check is reached through the interface cast, so it uses the
        /// INewerDependencyNotifier view of BaseDependency.
        /// </summary>
        public bool IsBaseNewer => ((INewerDependencyNotifier<CoreMaskData>) this).IsBaseNewer();

        #endregion

        #region Reused Code

        /// <summary>
        /// Returns null when the state is null or its DateModified is null or not above 0.
        /// Otherwise, Latest comes from DateModified and Oldest from the minimum History
        /// DateModified, falling back to Latest when History is null or empty. For example,
        /// DateModified 800 with no History gives Oldest and Latest both from 800.
        /// </summary>
        private static CaptureDates GetDepthSegmentCaptureDates(GeneralState depthSegmentEditing)
        {
            var dateModified = depthSegmentEditing?.DateModified;
            if (dateModified > 0)
            {
                var latest = UnixDateTimeConverter.FromUnixTimeMilliseconds(dateModified);
                var history = depthSegmentEditing.History?.Select(x => x.DateModified);
                return new CaptureDates
                {
                    Oldest = history != null && history.Any()
                        ? UnixDateTimeConverter.FromUnixTimeMilliseconds(history.Min())
                        : latest,
                    Latest = latest,
                };
            }
            return null;
        }

        #endregion
    }
}
