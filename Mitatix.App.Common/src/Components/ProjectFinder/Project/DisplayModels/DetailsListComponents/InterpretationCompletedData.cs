/*
 * Counts how many of a borehole's spectral classifications are marked completed and presents that
 * count as a fraction over the number of known sensors. It also gives the capture-time range
 * across those completed entries. Update filters Borehole.QaqcState.Object.SpectralClassification
 * down to completed entries and passes them to GetInterpretationDoneCaptureDates. AllSensors is
 * assigned from outside and drives SensorCount, Denominator and the ratio in SortBy. Many values
 * derive from the completed list and from AllSensors, so their setters raise change notices for
 * each dependent property.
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
    public class InterpretationCompletedData : IFractionData, INotifyPropertyChanged, ISensorComponent, INewerDependencyNotifier<InterpretationEditedData>, INewerBaseDependency
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int Numerator => InterpretationCompletedCount;

        /// <summary>
        /// The denominator is null when SensorCount is 0, so the fraction never has a zero
        /// denominator.
        /// </summary>
        public int? Denominator => SensorCount > 0 ? SensorCount : (int?) null;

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

        public string Name { get; } = "Interpretation Completed";

        public InterpretationCompletedData(BoreholeState borehole)
        {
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

        /// <summary>
        /// The list starts empty so that counts read 0 before Update finds any classifications.
        /// </summary>
        private List<ClassificationQAQCState> _interpretationCompletedClassifications =
            new List<ClassificationQAQCState>();

        public List<ClassificationQAQCState> InterpretationCompletedClassifications
        {
            get { return _interpretationCompletedClassifications; }
            set
            {
                if (Equals(_interpretationCompletedClassifications, value)) return;
                _interpretationCompletedClassifications = value;
                OnPropertyChanged(nameof(InterpretationCompletedCount));
                OnPropertyChanged(nameof(Numerator));
                OnPropertyChanged(nameof(InterpretationCompleted));
                OnPropertyChanged(nameof(SortBy));
                OnPropertyChanged(nameof(Sensors));
                OnPropertyChanged();
            }
        }

        public int InterpretationCompletedCount => InterpretationCompletedClassifications?.Count() ?? 0;

        /// <summary>
        /// True only when there is at least one sensor and at least as many completed
        /// classifications as sensors. For example, 4 of 4 is true, 3 of 4 is false, and 0 of 0 is
        /// false.
        /// </summary>
        public bool InterpretationCompleted =>
            SensorCount > 0 && InterpretationCompletedCount >= SensorCount;

        public IEnumerable<ISensorTitle> Sensors => InterpretationCompletedClassifications;

        private IEnumerable<ISensorTitle> _allSensors;

        public IEnumerable<ISensorTitle> AllSensors
        {
            get { return _allSensors; }
            set
            {
                if (Equals(_allSensors, value)) return;
                _allSensors = value;
                OnPropertyChanged(nameof(SensorCount));
                OnPropertyChanged(nameof(Denominator));
                OnPropertyChanged(nameof(InterpretationCompleted));
                OnPropertyChanged(nameof(SortBy));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null entries in AllSensors are not counted, and a null AllSensors counts as 0.
        /// </summary>
        public int SensorCount => AllSensors?.Count(x => x != null) ?? 0;

        /// <summary>
        /// Boxes a float ratio when sensors exist, so 3 of 4 gives 0.75f. When SensorCount is 0, it
        /// falls back to the raw int count.
        /// </summary>
        public object SortBy =>
            SensorCount > 0 ? InterpretationCompletedCount / (float) SensorCount : InterpretationCompletedCount;


        public void Update()
        {
            // When the classification list is absent, neither the completed list nor CaptureDates
            // is touched, so the earlier values remain.
            if (Borehole.QaqcState?.Object?.SpectralClassification != null)
            {
                InterpretationCompletedClassifications = Borehole.QaqcState.Object.SpectralClassification
                    .Where(x => x.Completed).ToList();
                CaptureDates = GetInterpretationDoneCaptureDates(InterpretationCompletedClassifications);
            }

            OnPropertyChanged(nameof(Numerator));
            OnPropertyChanged(nameof(Denominator));
            OnPropertyChanged(nameof(CaptureDates));
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnResume()
        {
            Update();
        }

        #region IDependent / INewerDependencyNotifier

        private InterpretationEditedData _baseDependency;

        public InterpretationEditedData BaseDependency
        {
            get { return _baseDependency; }
            set
            {
                if (Equals(_baseDependency, value)) return;
                _baseDependency = value;
                // This also notifies under the full name of the explicit IDependent member, so
                // both views of the dependency refresh.
                OnPropertyChanged("Mitatix.App.Common.UserControls.Interfaces.Dependencies.IDependent.BaseDependency");
                OnPropertyChanged();
            }
        }

        IBaseDependency IDependent.BaseDependency => BaseDependency;

        /// <summary>
        /// The cast is needed to reach IsBaseNewer() as defined for
        /// INewerDependencyNotifier&lt;InterpretationEditedData&gt;.
        /// </summary>
        public bool IsBaseNewer => ((INewerDependencyNotifier<InterpretationEditedData>) this).IsBaseNewer();

        #endregion

        #region Reused Code

        /// <summary>
        /// Returns null when no entry is completed. Latest is the largest completed DateModified.
        /// Oldest is the smallest of those timestamps and of every History DateModified across the
        /// list. For example, entries completed at 300 and 500 with a history entry at 100 give
        /// Oldest from 100 and Latest from 500.
        /// </summary>
        private static CaptureDates GetInterpretationDoneCaptureDates(List<ClassificationQAQCState> classificationQAQCs)
        {
            var done = classificationQAQCs.Where(x => x.Completed);
            if (!done.Any()) return null;
            var latest = UnixDateTimeConverter.FromUnixTimeMilliseconds(done.Select(x => x.DateModified).Max());
            var oldestModified = done.Select(x => x.DateModified).Min();
            var history = classificationQAQCs.Where(x => x.History != null).SelectMany(x => x.History)?.Select(x => x.DateModified);
            if (history != null && history.Any())
                oldestModified = System.Math.Min(oldestModified, history.Min());

            var oldest = UnixDateTimeConverter.FromUnixTimeMilliseconds(oldestModified);
            return new CaptureDates
            {
                Latest = latest,
                Oldest = oldest
            };
        }

        #endregion
    }
}
