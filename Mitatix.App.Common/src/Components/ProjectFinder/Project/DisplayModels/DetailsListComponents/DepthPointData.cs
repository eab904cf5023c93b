/*
 * Reports whether the borehole's depth-point QA/QC step is done, as a fraction of 0/1 or 1/1,
 * along with the oldest and latest capture times of that step. The constructor stores the borehole
 * and calls Update. Update reads Borehole.QaqcState.Object.DepthPoints, sets IsComplete and
 * CaptureDates, and then re-raises change notifications. OnResume repeats Update. Numerator is
 * derived from IsComplete, so every change to IsComplete also notifies Numerator.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.UserControls.Interfaces.Dependencies;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents
{
    public class DepthPointData : IFractionData, INotifyPropertyChanged, ICompletionStatus
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With the fixed Denominator of 1, this gives either 0/1 or 1/1.
        /// </summary>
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

        public string Name { get; } = "Depth Points";

        public DepthPointData(BoreholeState borehole)
        {
            // The null check happens here because Update, called next, dereferences Borehole
            // without checking it.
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
                OnPropertyChanged(nameof(Numerator));
                OnPropertyChanged();
            }
        }

        public void Update()
        {
            var dp = Borehole.QaqcState?.Object;
            if (dp?.DepthPoints != null)
            {
                IsComplete = dp.DepthPoints.Completed;

                long? dateModified = dp.DepthPoints.DateModified;
                // A null or non-positive timestamp fails this lifted comparison, so CaptureDates
                // is cleared instead of being built from it.
                if (dateModified > 0)
                {
                    var latest = UnixDateTimeConverter.FromUnixTimeMilliseconds(dateModified);
                    // Oldest is the smallest history timestamp, or the latest time when history is
                    // null or empty. For example, DateModified 2000 with history [1500, 900] gives
                    // Oldest from 900 and Latest from 2000.
                    var history = dp.DepthPoints.History?.Select(x => x.DateModified);
                    CaptureDates = new CaptureDates
                    {
                        Oldest = history != null && history.Any()
                            ? UnixDateTimeConverter.FromUnixTimeMilliseconds(history.Min())
                            : latest,
                        Latest = latest
                    };
                }
                else
                {
                    CaptureDates = null;
                }
            }
            else
            {
                IsComplete = false;
                CaptureDates = null;
            }

            // These are raised every time, so bound views refresh even when the setters above
            // returned early on equal values.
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
    }
}
