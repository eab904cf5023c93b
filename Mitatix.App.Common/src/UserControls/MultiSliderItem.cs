/*
 * Models one range of a multi-range slider, held both as absolute From/To bounds and as fractional
 * FromPercent/ToPercent bounds, along with its title and colours. Public bound setters store the
 * value, notify every property derived from it and raise a matching On…Changed event, while the
 * Update…Value methods store and notify without raising that event. When no title is set, Title is
 * built from the bounds in the current Mode. Assigning a title looks it up among the resolver's
 * minerals and lithologies to pick SelectedTab and the suggested search texts. Colour resolves
 * from the custom, base and JSON colours in that order.
 */
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.Report.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Mitatix.App.Common.UserControls
{
    public class MultiSliderItem : IMultiSliderItem
    {
        private double _toPercent;
        private double _fromPercent;
        private string _title;
        private string _recommendedMineralSearchText;
        private string _recommendedLithologySearchText;
        private double _from;
        private double _to;
        private CategorizationMode _mode;
        private HaveColour _jsonColor;
        private SimpleColour? _baseColour;
        private IPolymorphicColour _customColour;
        private CustomColourSource _selectedTab;
        private IMineralColorResolver _mineralColorResolver;
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event EventHandler<double> OnFromChanged;
        public event EventHandler<double> OnToChanged;
        public event EventHandler<double> OnFromPercentChanged;
        public event EventHandler<double> OnToPercentChanged;
        public event EventHandler<CategorizationMode> OnModeChanged;
        public MultiSliderItem()
        {
            // Starts in Absolute mode, so a new item's generated Title uses From and To.
            _mode = CategorizationMode.Absolute;
        }
        public double ToPercent
        {
            get => _toPercent;
            set
            {
                // Exact comparison; a value that IsEqual treats as equal to the stored one gets
                // past this check, but SetToPercent then skips the store and the event, while the
                // notifications below still fire.
                if (_toPercent == value)
                    return;

                // OnToPercentChanged is raised only when SetToPercent actually stored the value,
                // and it passes the new fraction.
                if (SetToPercent(value))
                    OnToPercentChanged?.Invoke(this, value);

                // Title, HasCustomTitle and PercentText are derived here, so bindings must re-read
                // them; some of these repeat notifications that SetToPercent already sent.
                NotifyPropertyChanged(nameof(Title));
                NotifyPropertyChanged(nameof(HasCustomTitle));
                NotifyPropertyChanged(nameof(PercentText));
                NotifyPropertyChanged(nameof(ToPercent));
            }
        }

        public double FromPercent
        {
            get => _fromPercent;
            set
            {
                if (_fromPercent == value)
                    return;

                // Same rule as ToPercent: the event fires only when SetFromPercent stored the
                // value.
                if (SetFromPercent(value))
                    OnFromPercentChanged?.Invoke(this, value);

                NotifyPropertyChanged(nameof(Title));

                NotifyPropertyChanged(nameof(HasCustomTitle));
                NotifyPropertyChanged(nameof(PercentText));
                NotifyPropertyChanged(nameof(FromPercent));
            }
        }

        /// <summary>
        /// Stores the value and notifies bindings without raising OnToPercentChanged, so code
        /// reacting to that event can write here without triggering it again.
        /// </summary>
        public void UpdateToPercentValue(double value)
        {
            SetToPercent(value);
        }

        public void UpdateFromPercentValue(double value)
        {
            SetFromPercent(value);
        }

        /// <summary>
        /// Returns true only when the value was stored; the public setter uses this to decide
        /// whether to raise its event.
        /// </summary>
        private bool SetToPercent(double value)
        {
            if (_toPercent.IsEqual(value)) return false;
            _toPercent = value;
            NotifyPropertyChanged(nameof(ToPercent));
            NotifyPropertyChanged(nameof(PercentText));
            NotifyPropertyChanged(nameof(Title));
            return true;
        }

        private bool SetFromPercent(double value)
        {
            if (_fromPercent.IsEqual(value)) return false;
            _fromPercent = value;
            NotifyPropertyChanged(nameof(FromPercent));
            NotifyPropertyChanged(nameof(PercentText));
            NotifyPropertyChanged(nameof(Title));
            return true;
        }
        public string Title
        {
            get
            {
                // Null or empty counts as no title, and text is generated from the bounds. In
                // Percent mode, FromPercent 0.25 and ToPercent 0.5 give "25-50 %"; in Absolute
                // mode, From 3.456 and To 12 give "3.46-12".
                if (string.IsNullOrEmpty(_title))
                {
                    switch (Mode)
                    {
                        case CategorizationMode.Percent:
                            return $"{FormatNumber(FromPercent * 100)}-{FormatNumber(ToPercent * 100)} %";
                        case CategorizationMode.Absolute:
                            return $"{FormatNumber(From)}-{FormatNumber(To)}";
                    }
                }

                // Reached when a title is set, or with no title in a mode other than the two
                // handled above; in that case the null or empty _title is returned.
                return _title;
            }
            set
            {
                // Ordinal comparison, so a change only in letter case still counts as a new title
                // and reruns the lookup.
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                NotifyPropertyChanged(nameof(HasCustomTitle));
                NotifyPropertyChanged();
                // Every title change reruns the mineral and lithology lookup against the new text,
                // which may be null.
                UpdateRecommendedSearchText(_title);
            }
        }

        private void UpdateRecommendedSearchText(string value)
        {
            var foundMinerals = new List<StringExtension.MatchResult<IMineralColour>>();
            var foundLithologies = new List<StringExtension.MatchResult<ICoreLogItem>>();


            // Recommended lists are only generated once a mineral colour resolver has been set.
            if (MineralColorResolver != null)
            {
                // Each list holds items whose Title matched below the threshold; the code below
                // takes the first entry of each list as that source's match.
                foundMinerals = StringExtension.MatchesBelowThreshold(MineralColorResolver.GetMinerals(), value, x => x.Title);
                foundLithologies = StringExtension.MatchesBelowThreshold(MineralColorResolver.GetCoreLogItems(), value, x => x.Title);
            }

            if (foundMinerals.Count > 0 && foundLithologies.Count > 0)
            {
                // The source with the smaller NormalizedDistance selects the tab, and a tie
                // selects Lithologies; both search texts are kept.
                if (foundMinerals[0].NormalizedDistance < foundLithologies[0].NormalizedDistance)
                {
                    SelectedTab = CustomColourSource.Minerals;
                }
                else
                {
                    SelectedTab = CustomColourSource.Lithologies;
                }
                RecommendedMineralSearchText = foundMinerals[0].ProcessedSearchString;
                RecommendedLithologySearchText = foundLithologies[0].ProcessedSearchString;
            }
            else if (foundMinerals.Count > 0)
            {
                RecommendedMineralSearchText = foundMinerals[0].ProcessedSearchString;
                RecommendedLithologySearchText = null;
                SelectedTab = CustomColourSource.Minerals;
            }
            else if (foundLithologies.Count > 0)
            {
                RecommendedLithologySearchText = foundLithologies[0].ProcessedSearchString;
                RecommendedMineralSearchText = null;
                SelectedTab = CustomColourSource.Lithologies;
            }
            // If neither list found anything, the search texts and tab keep their previous values,
            // yet all four notifications are still raised.
            NotifyPropertyChanged(nameof(RecommendedLithologySearchText));
            NotifyPropertyChanged(nameof(RecommendedMineralSearchText));
            NotifyPropertyChanged(nameof(HasRecommendedSearchText));
            NotifyPropertyChanged(nameof(SelectedTab));
        }

        public string RecommendedMineralSearchText
        {
            get => _recommendedMineralSearchText;
            set
            {
                if (string.Equals(_recommendedMineralSearchText, value, StringComparison.Ordinal)) return;
                _recommendedMineralSearchText = value;
                NotifyPropertyChanged(nameof(HasRecommendedSearchText));
                NotifyPropertyChanged();
            }
        }

        public string RecommendedLithologySearchText
        {
            get => _recommendedLithologySearchText;
            set
            {
                if (string.Equals(_recommendedLithologySearchText, value, StringComparison.Ordinal)) return;
                _recommendedLithologySearchText = value;
                NotifyPropertyChanged(nameof(HasRecommendedSearchText));
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// True only while at least one suggestion exists and no custom colour is chosen, which is
        /// why CustomColour's setter notifies this property.
        /// </summary>
        public bool HasRecommendedSearchText => (!string.IsNullOrEmpty(RecommendedLithologySearchText) || !string.IsNullOrEmpty(RecommendedMineralSearchText))
                                                && CustomColour == null;

        /// <summary>
        /// Unlike Title, this treats an empty string as a custom title; only null counts as absent.
        /// </summary>
        public bool HasCustomTitle => _title != null;

        public double From
        {
            get => _from;
            set
            {
                if (_from == value)
                    return;

                if (SetFrom(value))
                    OnFromChanged?.Invoke(this, value);

                NotifyPropertyChanged(nameof(Title));
                NotifyPropertyChanged(nameof(HasCustomTitle));
                NotifyPropertyChanged(nameof(From));
            }
        }
        /// <summary>
        /// Unlike SetFromPercent, this does not notify PercentText, which depends only on the
        /// percent bounds.
        /// </summary>
        private bool SetFrom(double value)
        {
            if (_from.IsEqual(value)) return false;
            _from = value;
            NotifyPropertyChanged(nameof(From));
            NotifyPropertyChanged(nameof(Title));
            return true;
        }

        /// <summary>
        /// Stores and notifies without raising OnFromChanged.
        /// </summary>
        public void UpdateFromValue(double value)
        {
            SetFrom(value);
        }

        public double To
        {
            get => _to;
            set
            {
                if (_to == value)
                    return;

                if (SetTo(value))
                    OnToChanged?.Invoke(this, value);

                NotifyPropertyChanged(nameof(Title));
                NotifyPropertyChanged(nameof(HasCustomTitle));
                NotifyPropertyChanged(nameof(To));
            }
        }

        private bool SetTo(double value)
        {
            if (_to.IsEqual(value)) return false;
            _to = value;
            NotifyPropertyChanged(nameof(To));
            NotifyPropertyChanged(nameof(Title));
            return true;
        }

        public void UpdateToValue(double value)
        {
            SetTo(value);
        }
        /// <summary>
        /// Width of the range in percent: FromPercent 0.25 and ToPercent 0.5 give (0.5 - 0.25) *
        /// 100 = 25, shown as "25%".
        /// </summary>
        public string PercentText => $"{FormatNumber((ToPercent - FromPercent) * 100)}%";
        /// <summary>
        /// Uses the current culture. Values of 100 or more are floored to a whole number (123.9
        /// becomes "123"), values from 10 up to 100 keep one optional decimal (12.34 becomes
        /// "12.3"), and smaller values, including negatives, keep up to two (3.456 becomes "3.46").
        /// </summary>
        private static string FormatNumber(double number)
        {
            if (number >= 100) return Math.Floor(number).ToString();
            return number.ToString(number >= 10 ? "00.#" : "0.##");
        }
        public CategorizationMode Mode
        {
            get => _mode;
            set
            {
                // The generated Title depends on Mode, so Title is re-notified before
                // OnModeChanged is raised.
                if (_mode == value) return;
                _mode = value;
                NotifyPropertyChanged(nameof(HasCustomTitle));
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(Title));
                OnModeChanged?.Invoke(this, value);
            }
        }
        public event EventHandler<IHaveColour> OnColourChanged;
        /// <summary>
        /// The custom colour wins, then the base colour, then the JSON colour; an unset nullable
        /// BaseColour boxes to null, so the lookup falls through to JsonColor.
        /// </summary>
        public IHaveColour Colour => (IHaveColour)CustomColour ?? (IHaveColour)BaseColour ?? JsonColor;
        public HaveColour JsonColor
        {
            get => _jsonColor;
            set
            {
                if (_jsonColor == value) return;
                _jsonColor = value;
                NotifyPropertyChanged(nameof(Colour));
                NotifyPropertyChanged();
            }
        }

        public SimpleColour? BaseColour
        {
            get => _baseColour;
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares the wrapped
                // values.
                if (Nullable.Equals(_baseColour, value)) return;
                _baseColour = value;
                NotifyPropertyChanged(nameof(Colour));
                NotifyPropertyChanged();
            }
        }

        public bool HasCustomColour => CustomColour != null;

        public IPolymorphicColour CustomColour
        {
            get => _customColour;
            set
            {
                // == on an interface type compares references, so an equal but distinct colour
                // object still counts as a change.
                if (_customColour == value) return;
                _customColour = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(Colour));
                NotifyPropertyChanged(nameof(HasCustomColour));
                NotifyPropertyChanged(nameof(HasRecommendedSearchText));
                // Raised after the notifications, with the new colour, which may be null.
                OnColourChanged?.Invoke(this, value);
            }
        }

        public CustomColourSource SelectedTab
        {
            get => _selectedTab;
            set
            {
                if (_selectedTab == value)
                    return;

                _selectedTab = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Assigning a resolver does not recompute suggestions; they are refreshed only when Title
        /// next changes.
        /// </summary>
        public IMineralColorResolver MineralColorResolver
        {
            get => _mineralColorResolver;
            internal set
            {
                if (Equals(_mineralColorResolver, value)) return;
                _mineralColorResolver = value;
                NotifyPropertyChanged();
            }
        }
    }
}
