/*
 * Holds the state for a spectral graph preview and the series plotted on it.
 * SpectralGraphPreviewViewModel stores axis bounds, the visible window, wavelength limits and the
 * series collection, and raises change notifications so bound views refresh. Each
 * HyperspectralSeries keeps its source data plus a copy scaled down by 100, and rebuilds its
 * displayed HyperspectralData through UpdateData whenever hull, normalize, range limit or source
 * data change. SpectralColorAllocator hands out colours from a fixed pool and takes them back,
 * HyperspectralSeriesIdentifier gives value equality over identifying fields, and
 * SomLevelDisplayModel picks a display name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.SpectralOperations;
using MvvmCross.Core.ViewModels;
using Classification = IXTADOR.Shared.Services.Classification;
using Files = IXTADOR.Shared.Services.Files;
using SpectralOperations = IXTADOR.Shared.Services.SpectralOperations;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral
{
    public class SpectralGraphPreviewViewModel : MvxViewModel
    {
        private double minValue;

        private double maxValue;

        private double visibleStartX;

        private double visibleEndX;

        private double minWaveLength;

        private double maxWaveLength;

        private bool applyHull;

        private ObservableCollection<HyperspectralSeries> allSpectralSeries;

        private double xStep;

        /// <summary>
        /// Built fresh on every read from MinWaveLength and MaxWaveLength and has no backing field,
        /// so those two setters must raise its change notification themselves.
        /// </summary>
        public Reports.ReportRange WavelengthRangeLimit => new Reports.ReportRange { From = this.MinWaveLength, To = this.MaxWaveLength };

        /// <summary>
        /// Built fresh on every read from VisibleStartX and VisibleEndX, so their setters raise its
        /// change notification as well.
        /// </summary>
        public Reports.ReportRange VisibleRange => new Reports.ReportRange { From = this.VisibleStartX, To = this.VisibleEndX };

        public double MinValue
        {
            get => this.minValue;
            set
            {
                // Uses exact double equality, so only an identical value skips the notification;
                // NaN never equals itself, so assigning NaN again notifies every time.
                if (this.minValue == value)
                {
                    return;
                }

                this.minValue = value;
                this.RaisePropertyChanged(() => this.MinValue);
            }
        }

        public double MaxValue
        {
            get => this.maxValue;
            set
            {
                if (this.maxValue == value)
                {
                    return;
                }

                this.maxValue = value;
                this.RaisePropertyChanged(() => this.MaxValue);
            }
        }

        public double VisibleStartX
        {
            get => this.visibleStartX;
            set
            {
                if (this.visibleStartX == value)
                {
                    return;
                }

                this.visibleStartX = value;
                // VisibleRange is derived from this field, so it must be notified too or bindings
                // to it keep the old range.
                this.RaisePropertyChanged(() => this.VisibleRange);
                this.RaisePropertyChanged(() => this.VisibleStartX);
            }
        }

        public double VisibleEndX
        {
            get => this.visibleEndX;
            set
            {
                if (this.visibleEndX == value)
                {
                    return;
                }

                this.visibleEndX = value;
                this.RaisePropertyChanged(() => this.VisibleRange);
                this.RaisePropertyChanged(() => this.VisibleEndX);
            }
        }

        public double MinWaveLength
        {
            get => this.minWaveLength;
            set
            {
                if (this.minWaveLength == value)
                {
                    return;
                }

                this.minWaveLength = value;
                // WavelengthRangeLimit depends on this value, so it is refreshed along with the
                // property itself.
                this.RaisePropertyChanged(() => this.WavelengthRangeLimit);
                this.RaisePropertyChanged(() => this.MinWaveLength);
            }
        }

        public double MaxWaveLength
        {
            get => this.maxWaveLength;
            set
            {
                if (this.maxWaveLength == value)
                {
                    return;
                }

                this.maxWaveLength = value;
                this.RaisePropertyChanged(() => this.WavelengthRangeLimit);
                this.RaisePropertyChanged(() => this.MaxWaveLength);
            }
        }

        /// <summary>
        /// Only stores the flag and notifies; this setter passes nothing to the series, each of
        /// which has its own ApplyHull.
        /// </summary>
        public bool ApplyHull
        {
            get => this.applyHull;
            set
            {
                if (this.applyHull == value)
                {
                    return;
                }

                this.applyHull = value;
                this.RaisePropertyChanged(() => this.ApplyHull);
            }
        }

        public ObservableCollection<HyperspectralSeries> AllSpectralSeries
        {
            get => this.allSpectralSeries;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check: a
                // new collection with the same items still notifies, while adding to or removing
                // from the current collection never passes through this setter.
                if (Equals(this.allSpectralSeries, value))
                {
                    return;
                }

                this.allSpectralSeries = value;
                this.RaisePropertyChanged(() => this.AllSpectralSeries);
            }
        }

        public double XStep
        {
            get => this.xStep;

            set
            {
                if (this.xStep == value)
                {
                    return;
                }

                this.xStep = value;
                this.RaisePropertyChanged(() => this.XStep);
            }
        }
    }

    public class HyperspectralSeries : ClassMeanLibrary, IHaveColour, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The source data exactly as given; every rebuild starts from this or from the scaled
        /// copy, so switching a transform off gives back the untransformed view.
        /// </summary>
        private SpectralOperations.HyperspectralData _originalData;

        /// <summary>
        /// Copy with each reflectance divided by 100 and rounded to two decimals; shown only while
        /// both hull and normalize are off.
        /// </summary>
        private SpectralOperations.HyperspectralData _originalWithReducedReflectionData;

        private Sensor _sensor;

        private bool _applyHull;

        private bool _normalize;

        private bool _limitRange;

        private System.Windows.Input.ICommand _removeCommand;

        /// <summary>
        /// The base class receives the raw data first, and then UpdateData replaces the displayed
        /// data with the scaled copy because every flag starts false. The sensor and both data
        /// fields must be assigned before UpdateData, which reads them.
        /// </summary>
        public HyperspectralSeries(SpectralOperations.HyperspectralData hyperspectralData, string libraryTitle, Sensor sensor)
            : base(hyperspectralData, libraryTitle)
        {
            _sensor = sensor;
            _originalData = hyperspectralData;
            _originalWithReducedReflectionData = ReduceReflection(_originalData);
            this.UpdateData();
        }

        /// <summary>
        /// Divides each reflectance by 100 and rounds to two decimals with Math.Round's default
        /// to-even midpoint rule, e.g. 45.678 becomes 0.45678 and then 0.46. Empty reflectance
        /// returns the same instance. The loop runs over the wavelength count and indexes
        /// reflectance with it, so both are expected to have the same length.
        /// </summary>
        private SpectralOperations.HyperspectralData ReduceReflection(SpectralOperations.HyperspectralData data)
        {
            if (!data.Reflectance.Any())
            {
                return data;
            }

            var reflectance = data.Reflectance.ToArray();
            var wavelengths = data.Wavelengths.ToArray();
            for (var index = 0; index < wavelengths.Length; index++)
            {
                reflectance[index] = Math.Round(reflectance[index] / 100, 2);
            }

            return new SpectralOperations.HyperspectralData(reflectance, wavelengths);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters below need no
        /// string literals.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberNameAttribute]string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Public entry point that raises the same event for any property name given by outside
        /// code.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private System.Windows.Point _position;

        public System.Windows.Point Position
        {
            get { return this._position; }
            set
            {
                if (System.Windows.Point.Equals(_position, value))
                {
                    return;
                }
                this._position = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Replaces the source data and title, then rebuilds. A different sensor clears the range
        /// limit; with the same sensor the stored bounds stay active and trim the new data too.
        /// Hull and normalize settings carry over unchanged.
        /// </summary>
        public void ChangeTo(SpectralOperations.HyperspectralData hyperspectralData, string title, Sensor sensor)
        {
            if (_sensor != sensor)
            {
                _sensor = sensor;

                // If sensor has changed then reset Limit Range, since
                // ranges are different.
                _limitRange = false;
            }

            this._originalData = hyperspectralData;
            this._originalWithReducedReflectionData = ReduceReflection(this._originalData);
            this.LibraryTitle = title;

            this.UpdateData();
        }

        private int _r;
        public int R
        {
            get
            {
                return this._r;
            }

            private set
            {
                if (this._r == value) return;
                this._r = value;
                this.NotifyPropertyChanged();
            }
        }

        private int _g;
        public int G
        {
            get
            {
                return this._g;
            }

            private set
            {
                if (this._g == value) return;
                this._g = value;
                this.NotifyPropertyChanged();
            }
        }

        private int _b;
        public int B
        {
            get
            {
                return this._b;
            }

            private set
            {
                if (this._b == value) return;
                this._b = value;
                this.NotifyPropertyChanged();
            }
        }

        private bool _isColourSet;
        public bool IsColourSet
        {
            get
            {
                return this._isColourSet;
            }

            private set
            {
                if (this._isColourSet == value) return;
                this._isColourSet = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Each component setter notifies only when its value changes. IsColourSet becomes true on
        /// the first call and nothing here sets it back, including when the allocator assigns
        /// black.
        /// </summary>
        public void SetColor(int r, int g, int b)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.IsColourSet = true;
        }

        public bool ApplyHull
        {
            get
            {
                return this._applyHull;
            }
            set
            {
                if (this._applyHull == value) return;
                this._applyHull = value;
                this.NotifyPropertyChanged();

                // Rebuilds the displayed data right away, so toggling the flag immediately
                // switches between the raw and the scaled source.
                this.UpdateData();
            }
        }

        public bool Normalize
        {
            get
            {
                return this._normalize;
            }
            set
            {
                if (this._normalize == value) return;
                this._normalize = value;
                this.NotifyPropertyChanged();

                this.UpdateData();
            }
        }

        public System.Windows.Input.ICommand RemoveCommand
        {
            get
            {
                return this._removeCommand;
            }

            set
            {
                if (Equals(this._removeCommand, value)) return;
                this._removeCommand = value;
                this.NotifyPropertyChanged();

                // Keeps CanRemove in step with the command: true while a command is set, false
                // once it is cleared to null.
                CanRemove = value != null;
            }
        }

        private bool _canRemove;
        public bool CanRemove
        {
            get { return _canRemove; }
            set
            {
                if (_canRemove == value) return;
                _canRemove = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Extreme defaults leave the range unbounded, but they only matter once LimitRange has set
        /// the flag.
        /// </summary>
        private double _minWaveLength = double.MinValue;
        private double _maxWaveLength = double.MaxValue;

        /// <summary>
        /// First chooses the base: the raw data when hull or normalize is on, otherwise the copy
        /// scaled by 100. Then trims the range, computes the hull, and normalizes, in that order,
        /// so the hull sees only the kept wavelengths and normalization scales the hull result.
        /// Example with reflectance 20, 40, 80: normalize alone gives 25, 50, 100; all flags off
        /// gives 0.2, 0.4, 0.8.
        /// </summary>
        private void UpdateData()
        {
            this.HyperspectralData = this.ApplyHull || this.Normalize ? this._originalData :
                this._originalWithReducedReflectionData;

            if (_limitRange)
            {
                this.HyperspectralData = RemoveDataOutOfRange(HyperspectralData);
            }

            if (this.ApplyHull)
            {
                this.HyperspectralData = this.ComputeHull(this.HyperspectralData);
            }

            if (this.Normalize)
            {
                this.HyperspectralData = this.ApplyNormalize(this.HyperspectralData);
            }
        }

        /// <summary>
        /// Counts wavelengths below the minimum as a leading block to skip, and those from the
        /// minimum up to the maximum inclusive as the block to keep. This relies on ascending
        /// wavelengths: with 400, 500, 600, 700 and bounds 450 to 650, startIndex is 1 and count is
        /// 2, keeping 500 and 600. Values above the maximum are dropped by Take.
        /// </summary>
        private SpectralOperations.HyperspectralData RemoveDataOutOfRange(
            SpectralOperations.HyperspectralData hyperspectralData)
        {
            var startIndex = 0;
            var count = 0;
            foreach (var wavelength in hyperspectralData.Wavelengths)
            {
                if (wavelength < _minWaveLength)
                {
                    startIndex++;
                }
                else if (wavelength <= _maxWaveLength)
                {
                    count++;
                }
            }

            // Reflectance and wavelengths are skipped and taken by the same amounts, so each
            // reflectance stays paired with its wavelength.
            var reflectances = hyperspectralData.Reflectance.Skip(startIndex).Take(count);
            var wavelengths = hyperspectralData.Wavelengths.Skip(startIndex).Take(count);

            return new SpectralOperations.HyperspectralData(reflectances, wavelengths);
        }

        /// <summary>
        /// Divides every reflectance by the largest one and scales to 100 with five decimals, so
        /// the peak becomes exactly 100; e.g. 30 with a maximum of 60 gives 50. Empty input returns
        /// the same instance. With a maximum of zero, double division gives NaN or infinity rather
        /// than throwing.
        /// </summary>
        public SpectralOperations.HyperspectralData ApplyNormalize(SpectralOperations.HyperspectralData data)
        {
            if (!data.Reflectance.Any())
            {
                return data;
            }

            var reflectance = data.Reflectance.ToArray();
            var wavelengths = data.Wavelengths.ToArray();
            var max = data.Reflectance.Max();
            for (var index = 0; index < wavelengths.Length; index++)
            {
                reflectance[index] = Math.Round((reflectance[index] / max) * 100, 5);
            }

            return new SpectralOperations.HyperspectralData(reflectance, wavelengths);
        }

        /// <summary>
        /// Empty input is returned as is; otherwise ConvexHull computes the hull from the data and
        /// the current sensor, which ChangeTo may have replaced.
        /// </summary>
        private SpectralOperations.HyperspectralData ComputeHull(SpectralOperations.HyperspectralData data)
        {
            if (!data.Reflectance.Any())
            {
                return data;
            }

            var convexHull = new SpectralOperations.ConvexHull();
            return convexHull.ComputeHull(data, _sensor);
        }

        /// <summary>
        /// Turns trimming on with inclusive bounds and rebuilds right away. The bounds are not
        /// checked; a minimum above the maximum leaves no wavelength in range, so the result is
        /// empty.
        /// </summary>
        public void LimitRange(double minWaveLength, double maxWaveLength)
        {
            this._limitRange = true;
            this._minWaveLength = minWaveLength;
            this._maxWaveLength = maxWaveLength;

            this.UpdateData();
        }

        /// <summary>
        /// Ordinal comparison below means a colour string that differs only in letter case still
        /// counts as a change and notifies.
        /// </summary>
        private string _labelColor = "#000000";

        public string LabelColor
        {
            get
            {
                return this._labelColor;
            }

            set
            {
                if (string.Equals(this._labelColor, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._labelColor = value;
                this.NotifyPropertyChanged();
            }
        }

        private bool _isSelected;

        /// <summary>
        /// Virtual, so it names the property explicitly; the notified name stays "IsSelected" in
        /// any override that calls this setter.
        /// </summary>
        public virtual bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                if (this._isSelected == value)
                {
                    return;
                }

                this._isSelected = value;
                this.NotifyPropertyChanged("IsSelected");
            }
        }
    }

    /// <summary>
    /// Pairs a SomLevel with an optional alias; neither property raises change notifications.
    /// </summary>
    public class SomLevelDisplayModel
    {
        public SomLevelDisplayModel(SpectralOperations.SomLevel somLevel, Files.DataTransferObjects.FileTypeAlias fileTypeAlias)
        {
            SomLevel = somLevel;
            FileTypeAlias = fileTypeAlias;
        }

        public string Name
        {
            get
            {
                // An alias takes priority; without one the name comes from the level's
                // description.
                if (this.FileTypeAlias != null)
                    return FileTypeAlias.AliasDisplayName;

                return this.SomLevel.GetDescription();
            }
        }

        public Files.DataTransferObjects.FileTypeAlias FileTypeAlias { get; set; }

        public SpectralOperations.SomLevel SomLevel { get; set; }
    }

    /// <summary>
    /// Gives each series a distinct colour from a fixed pool of eight, in list order, and puts
    /// released colours back for reuse.
    /// </summary>
    public class SpectralColorAllocator
    {
        /// <summary>
        /// A value type, so List.Remove and the lookups below match by field values rather than by
        /// reference.
        /// </summary>
        private struct Color
        {
            public int R;
            public int B;
            public int G;
        }

        private readonly List<Color> _unallocated = new List<Color>
                                                    {
                                                        new Color
                                                        {
                                                            B = 242,
                                                            G = 149,
                                                            R = 33
                                                        },
                                                        new Color
                                                        {
                                                            R = 243,
                                                            G = 67,
                                                            B = 54
                                                        },
                                                        new Color
                                                        {
                                                            R = 76,
                                                            G = 174,
                                                            B = 80
                                                        },
                                                        new Color
                                                        {
                                                            R = 254,
                                                            G = 192,
                                                            B = 7
                                                        },
                                                        new Color
                                                        {
                                                            R = 96,
                                                            G = 125,
                                                            B = 138
                                                        },
                                                        new Color
                                                        {
                                                            R = 232,
                                                            G = 30,
                                                            B = 99
                                                        },
                                                        new Color
                                                        {
                                                            R = 63,
                                                            G = 81,
                                                            B = 180
                                                        },
                                                        new Color
                                                        {
                                                            R = 204,
                                                            G = 219,
                                                            B = 57
                                                        }
                                                    };

        /// <summary>
        /// Colours currently held by series; ReleaseColor looks here to find a series' colour.
        /// </summary>
        private readonly List<Color> _allocated = new List<Color>();

        public void AllocateColor(HyperspectralSeries series)
        {
            // Once all eight colours are in use, the series gets black and nothing is recorded as
            // allocated.
            if (this._unallocated.Count == 0)
            {
                series.SetColor(0, 0, 0);
                return;
            }

            // The list is known to be non-empty here, so this yields its first entry, and Remove
            // takes out that same colour because pool entries differ.
            var color = this._unallocated.FirstOrDefault();
            this._unallocated.Remove(color);
            series.SetColor(color.R, color.G, color.B);
            this._allocated.Add(color);
        }

        /// <summary>
        /// Finds the allocated colour by comparing the series' current components, so it works only
        /// while the series still has the colour it was given.
        /// </summary>
        public void ReleaseColor(HyperspectralSeries series)
        {
            var color = this._allocated.FirstOrDefault(x => x.R == series.R && x.B == series.B && x.G == series.G);
            this._allocated.Remove(color);
            // Released colours go to the end of the pool, so they are handed out again only after
            // the colours that were never used.
            this._unallocated.Add(color);
        }
    }

    /// <summary>
    /// Identifies a series by where it comes from, for lookup and comparison by value.
    /// </summary>
    public class HyperspectralSeriesIdentifier
    {
        public Sensor Sensor { get; set; }

        public Classification.DataTransferObjects.ClassificationGroup ClassificationGroup { get; set; }

        public string ProjectId { get; set; }

        public string BoreholeId { get; set; }

        public string BoxId { get; set; }

        public int Class { get; set; }

        public string Title { get; set; }

        public bool IsLibrary { get; set; }

        public string Mineral { get; set; }

        public string BoreholeName { get; set; }

        /// <summary>
        /// XORs each field's hash shifted by a different number of bits, treating null as 0; bits
        /// shifted past 32 are lost. Example: IsLibrary true, Class 3, null strings and group,
        /// Sensor value 0 gives (1 &lt;&lt; 28) ^ (3 &lt;&lt; 20) = 271581184.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.IsLibrary ? 1 << 28 : 0) ^
                                              (this.BoxId != null ? this.BoxId.GetHashCode() << 24 : 0) ^
                                              this.Class << 20 ^
                                              (this.Mineral != null ? this.Mineral.GetHashCode() << 16 : 0) ^
                                              (this.BoreholeId != null ? this.BoreholeId.GetHashCode() << 12 : 0) ^
                                              (this.ProjectId != null ? this.ProjectId.GetHashCode() << 8 : 0) ^
                                              (this.ClassificationGroup != null
                                                   ? this.ClassificationGroup.GetHashCode() << 4
                                                   : 0) ^
                                              (int)this.Sensor;
        }

        public override bool Equals(object obj)
        {
            // The as-cast gives null for any other type, so comparing with a non-identifier
            // returns false.
            return this.Equals(obj as HyperspectralSeriesIdentifier);
        }

        /// <summary>
        /// Equality, including the == operator, compares the same fields that make up the hash
        /// code. Title and BoreholeName take no part in the hash, so they never affect equality.
        /// </summary>
        public bool Equals(HyperspectralSeriesIdentifier obj)
        {
            // The static string.Equals and object.Equals treat two nulls as equal, and
            // object.Equals defers to ClassificationGroup's own Equals when both are set.
            return obj != null && obj.IsLibrary == this.IsLibrary &&
                   string.Equals(obj.BoxId, this.BoxId) && obj.Class == this.Class &&
                   string.Equals(obj.Mineral, this.Mineral) && string.Equals(obj.BoreholeId, this.BoreholeId) &&
                   string.Equals(obj.ProjectId, this.ProjectId) &&
                   Equals(obj.ClassificationGroup, this.ClassificationGroup) && obj.Sensor == this.Sensor;
        }

        /// <summary>
        /// Reference checks come first so two nulls compare equal and one null never does, without
        /// calling Equals on null.
        /// </summary>
        public static bool operator ==(HyperspectralSeriesIdentifier c1, HyperspectralSeriesIdentifier c2)
        {
            if (ReferenceEquals(c1, c2))
            {
                return true;
            }

            if (ReferenceEquals(c1, null))
            {
                return false;
            }

            if (ReferenceEquals(c2, null))
            {
                return false;
            }

            return c1.Equals(c2);
        }

        public static bool operator !=(HyperspectralSeriesIdentifier c1, HyperspectralSeriesIdentifier c2)
        {
            // Defined through == so the two operators always give opposite results, including for
            // nulls.
            return !(c1 == c2);
        }
    }
}
