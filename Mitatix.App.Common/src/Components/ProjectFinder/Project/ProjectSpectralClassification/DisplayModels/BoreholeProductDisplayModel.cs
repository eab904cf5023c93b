/*
 * Builds one borehole row for a spectral classification product table, holding display strings,
 * lock data and a per-filter product status list. The constructor reads a BoreholeState, an
 * optional lock, the active filters and the product statuses for that borehole. When a lock is
 * present, it turns each filter into one status cell and totals the outstanding boxes. Property
 * setters raise change notifications for binding, and IsComplete also invokes a callback supplied
 * by the owner. GroupingOn and GroupingOff toggle the alphabetical group header after
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels
{
    public class BoreholeProductDisplayModel : MvxNotifyPropertyChanged
    {
        #region Parent methods

        /// <summary>
        /// Callback from the owner, invoked only when IsComplete changes through its setter; the
        /// constructor writes _isComplete directly, so the callback does not fire during
        /// construction.
        /// </summary>
        private Action _notifyOfPropertyChanged;

        #endregion

        #region Display properties

        /// <summary>
        /// Stays null while grouping is off; otherwise holds the upper-cased first character of
        /// Name.
        /// </summary>
        private string _grouping;
        /// <summary>
        /// Gets all products associated with this borehole.
        /// </summary>
        public List<string> Products { get; } = new List<string>();

        /// <summary>
        /// Gets the product names associated with this borehole.
        /// </summary>
        public List<string> ProductNames { get; }

        /// <summary>
        /// Gets the number of boxes awaiting processing.
        /// </summary>
        public int Count { get; }

        /// <summary>
        /// Gets or sets the alphabetical grouping from which this borehole
        /// resides.
        /// </summary>
        public string Grouping
        {
            get => _grouping;
            private set
            {
                // The comparison ignores case, so changing "kb" to "KB" keeps the old casing and
                // raises nothing; the other string setters behave the same way.
                if (string.Equals(_grouping, value, StringComparison.CurrentCultureIgnoreCase)) return;
                _grouping = value;
                RaisePropertyChanged(() => Grouping);
            }
        }

        private string _name;
        /// <summary>
        /// Gets or sets the name of the borehole.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.CurrentCultureIgnoreCase)) return;
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private string _boxCount;
        public string BoxCount
        {
            get => _boxCount;
            set
            {
                if (string.Equals(_boxCount, value, StringComparison.CurrentCultureIgnoreCase)) return;
                _boxCount = value;
                RaisePropertyChanged(() => BoxCount);
            }
        }

        private string _boreholeDepth;
        public string BoreholeDepth
        {
            get => _boreholeDepth;
            set
            {
                if (string.Equals(_boreholeDepth, value, StringComparison.CurrentCultureIgnoreCase)) return;
                _boreholeDepth = value;
                RaisePropertyChanged(() => BoreholeDepth);
            }
        }

        private string _boreholeMeasurementUnit;
        public string BoreholeMeasurementUnit
        {
            get => _boreholeMeasurementUnit;
            set
            {
                if (string.Equals(_boreholeMeasurementUnit, value, StringComparison.CurrentCultureIgnoreCase)) return;
                _boreholeMeasurementUnit = value;
                RaisePropertyChanged(() => BoreholeMeasurementUnit);
            }
        }

        private string _boreholeToolTipSummary;
        public string BoreholeToolTipSummary
        {
            get => _boreholeToolTipSummary;
            set
            {
                if (string.Equals(_boreholeToolTipSummary, value, StringComparison.CurrentCultureIgnoreCase)) return;
                _boreholeToolTipSummary = value;
                RaisePropertyChanged(() => BoreholeToolTipSummary);
            }
        }

        private BoreholeState _boreholeState;
        public BoreholeState BoreholeState
        {
            get => _boreholeState;
            set
            {
                // object.Equals uses the type's own Equals override if one exists, and reference
                // equality otherwise.
                if (Equals(_boreholeState, value)) return;
                _boreholeState = value;
                RaisePropertyChanged(() => BoreholeState);
            }
        }

        private bool _isComplete;
        /// <summary>
        /// Gets or sets whether this borehole has all of its products processed.
        /// </summary>
        public bool IsComplete
        {
            get => _isComplete;
            set
            {
                // The owner callback runs only after the binding notification, and only on a real
                // change.
                if (_isComplete == value) return;
                _isComplete = value;
                RaisePropertyChanged(() => IsComplete);
                RaisePropertyChanged(() => IsComplete);
                _notifyOfPropertyChanged?.Invoke();
            }
        }

        public bool CanEditLock
        {
            // The && binds tighter than ||, so this reads HasLock && ((locked && not complete) ||
            // mine); for example, a locked, completed borehole owned by someone else gives false.
            get
            {
                // Borehole is locked and not complete
                // or I own it
                return HasLock && (Lock.IsBoreholeLocked && !Lock.IsComplete || Lock.IsMine == true);
            }
        }

        public bool HasLock => Lock != null;
        public IXTADOR.Shared.Services.Locks.ISpectralClassificationLockData Lock { get; }
        #endregion

        #region Constructor
        public BoreholeProductDisplayModel(
            BoreholeState borehole,
            IXTADOR.Shared.Services.Locks.ISpectralClassificationLockData @lock,
            List<Mosaic.SpectralClassification.DataModels.SpectralClassificationFilter> filters,
            IEnumerable<ClassificationProductStatus> productsForBorehole,
            Action notifyOfPropertyChanged
            )
        {
            // Built from every filter even when borehole is null, so each entry lines up by index
            // with the cells added to Products.
            ProductNames = filters.Select(x =>
                x.Sensor.ToString() + Environment.NewLine + x.ClassificationGroup.GROUPTITLE).ToList();

            _notifyOfPropertyChanged = notifyOfPropertyChanged;
            // With a null borehole, every display property, Lock and Grouping stay null, Products
            // stays empty and Count stays 0.
            if (borehole != null)
            {
                var count = borehole.BoxCount;
                Name = borehole.Name;
                // A missing box count is shown as "0", but count itself stays null for the product
                // loop below.
                BoxCount = count?.ToString() ?? "0";
                var isInFeet = borehole.IsInFeet;
                BoreholeDepth = borehole.OverallDepth.ToString();
                BoreholeMeasurementUnit = "m";
                // A null IsInFeet is treated as metres.
                if (isInFeet ?? false)
                {
                    BoreholeMeasurementUnit = "ft";
                }
                // For example, 12 boxes at depth 150 in feet give "Box Count: 12\nBorehole Depth:
                // 150 (ft)".
                BoreholeToolTipSummary = @"Box Count: " + BoxCount + "\n" + @"Borehole Depth: " + BoreholeDepth + @" (" + BoreholeMeasurementUnit + @")";
                BoreholeState = borehole;
                // Name must be non-null and non-empty here; for example, "kb-07" gives the group
                // "K".
                Grouping = Name.Substring(0, 1).ToUpperInvariant();
                Lock = @lock;

                // If we already have a lock on the borehole, go through filters
                // to see if processing has occurred
                if (HasLock)
                {
                    // Default complete it true if we have a lock.
                    // A complete borehole is marked as bad by the database query
                    // where as an incomplete has no lock.
                    _isComplete = @lock.IsComplete;

                    // Products and Count are filled only while a lock exists; otherwise they keep
                    // their initial empty list and 0.
                    Products.Clear();
                    Count = 0;
                    // Populate where sensor has been processed
                    foreach (var filter in filters)
                    {
                        // The first status matching both classification group and sensor is used;
                        // any later duplicates are ignored.
                        var productStatus = productsForBorehole
                            .FirstOrDefault(x =>
                                x.ClassificationGroup == filter.ClassificationGroup && x.SensorId == filter.Sensor);

                        // The empty placeholder keeps Products the same length and order as
                        // ProductNames.
                        if (productStatus == null)
                        {
                            // There must be a status for each sensor indicating product. CHeck for completion
                            // and see if complete mark otherwise
                            Products.Add("");
                            continue;
                        }

                        // While UnlockableTime is still in the future, every filter that has a
                        // status shows "G", and Count is not increased.
                        if (@lock.UnlockableTime != null && @lock.UnlockableTime > DateTime.UtcNow)
                        {
                            Products.Add("G");
                            continue;
                        }

                        // IsOutOfDate is a nullable bool, so null falls to the default branch.
                        switch (productStatus.IsOutOfDate)
                        {
                            case true:
                                // Product doesn't exist

                                if (count != null)
                                {
                                    // Each out-of-date product adds the borehole's box count; for
                                    // example, 3 filters with 2 out of date and 5 boxes give Count
                                    // 10 and Products ["5","5","0"].
                                    Count = Count + count.Value;
                                }
                                // When count is null, Nullable.ToString yields an empty string and
                                // Count is left unchanged.
                                Products.Add(count.ToString());
                                break;
                            case false:
                                // Product exists
                                Products.Add("0");
                                break;
                            default:
                                // Unknown! (Most likely used on classification server vice GeoLog)
                                Products.Add("N/A");
                                break;
                        }
                    }
                }
            }
        }
        #endregion

        #region Alphabetical grouping

        public void GroupingOff()
        {
            // Raises a change only if a grouping was set.
            Grouping = null;
        }

        public void GroupingOn()
        {
            // Uses the same first-character rule as the constructor, so Name must still be
            // non-empty.
            Grouping = Name.Substring(0, 1).ToUpperInvariant();
        }
        #endregion
    }
}
