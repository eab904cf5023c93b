/*
 * Holds the editable state of one annotation definition for a bound view, turning an
 * AnnotationDefinition into observable properties on construction and back into a new
 * AnnotationDefinition through ToDefinition. Each setter ignores an unchanged value and raises
 * change notifications for the derived properties that read it, so ValidationError, HasPattern,
 * ShowPatternPreview and HasRecommendedSearchText stay current in the view. Changing Name runs a
 * fuzzy match against the minerals and lithologies from the colour resolver, which fills the
 * recommended search texts and switches the colour source tab. Removal goes to the owner through
 * the callback passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.Report.Settings;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.DisplayModels
{
    public class AnnotationDefinitionDisplayModel : MvxNotifyPropertyChanged
    {
        string _idValue;
        string _name;
        string _shortCode;
        IPolymorphicColour _colour;
        int _order;
        bool _isDragging;
        bool _isDropTarget;

        /// <summary>
        /// These two texts are set from the first fuzzy match of Name in
        /// UpdateRecommendedSearchText and feed HasRecommendedSearchText.
        /// </summary>
        string _recommendedLithologySearchText;
        string _recommendedMineralSearchText;
        CustomColourSource _selectedTab;
        bool _showColourPickers;
        bool _showPatternPicker;
        /// <summary>
        /// Only meaningful while the pattern picker is shown; ToDefinition drops it otherwise.
        /// </summary>
        IPolymorphicColour _patternColour;
        /// <summary>
        /// Holds a full asset path from PatternOptions, not the bare file name that
        /// AnnotationDefinition stores.
        /// </summary>
        string _pattern;

        /// <summary>
        /// May be null; Minerals and Lithologies then return null and a Name change finds no
        /// matches.
        /// </summary>
        public IMineralColorResolver MineralColorResolver { get; }

        /// <summary>
        /// A null definition leaves every editable field at its default, so ValidationError asks
        /// for a name until one is set; the remove command and resolver are wired in either case.
        /// </summary>
        public AnnotationDefinitionDisplayModel(
            AnnotationDefinition definition,
            Action<AnnotationDefinitionDisplayModel> remove,
            IMineralColorResolver colorResolver)
        {
            if (definition != null)
            {
                // The stored pattern is only the file name, but the picker works with full asset
                // paths. A suffix match maps it back to the first path that ends with it. For
                // example, "Rock07.png" becomes
                // "/Mitatix;component/Assets/LithoImages/Rock07.png". A name with no match gives
                // null, which hides the picker.
                string calculatedPattern = null;
                if (definition.Pattern != null)
                {
                    calculatedPattern = PatternOptions.FirstOrDefault(x => x.EndsWith(definition.Pattern));
                }
                _id = definition._id;
                // MineralColorResolver is only assigned at the end of the constructor, so the Name
                // setter's recommendation pass sees no resolver here and leaves the recommended
                // texts and tab untouched; InitSelectedTab sets the tab instead.
                Name = definition.Name;
                ShortCode = definition.ShortCode;
                Colour = definition.Colour;
                Pattern = calculatedPattern;
                // PatternColour is set before ShowPatternPicker so that the picker setter only
                // creates a default pattern colour when the definition had none.
                PatternColour = definition.PatternColour;
                Order = definition.Order;
                // True only when the stored file name matched one of PatternOptions.
                ShowPatternPicker = Pattern != null;
                // Runs after Colour is assigned because it picks the tab from the colour's runtime
                // type; a null colour, or one of another kind, leaves the tab at its default
                // value.
                InitSelectedTab();
            }
            RemoveAction = remove;
            // The command hands this display model to the owner's callback; with a null callback
            // it does nothing.
            RemoveCommand = new MvxCommand(() => { RemoveAction?.Invoke(this); });
            MineralColorResolver = colorResolver;
        }

        /// <summary>
        /// Checks in a fixed order, so a colour implementing more than one of these types selects
        /// the first match: HaveColour, then ICoreLogItem, then IMineralColour.
        /// </summary>
        void InitSelectedTab()
        {
            if (Colour is HaveColour)
            {
                SelectedTab = CustomColourSource.ColourPicker;
            }
            else if (Colour is ICoreLogItem)
            {
                SelectedTab = CustomColourSource.Lithologies;
            }
            else if (Colour is IMineralColour)
            {
                SelectedTab = CustomColourSource.Minerals;
            }
        }

        public string _id
        {
            get => _idValue;
            set
            {
                // The static string.Equals compares by value and accepts nulls on either side.
                if (string.Equals(_idValue, value))
                {
                    return;
                }
                this._idValue = value;
                RaisePropertyChanged(() => _id);
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                // Besides notifying, a changed name reruns the mineral and lithology
                // recommendation, which can switch SelectedTab.
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged(() => ValidationError);
                    RaisePropertyChanged(() => Name);
                    RaisePropertyChanged(() => Name);
                    UpdateRecommendedSearchText(value);
                }
            }
        }

        public string ShortCode
        {
            get => _shortCode;
            set
            {
                if (_shortCode != value)
                {
                    _shortCode = value;
                    RaisePropertyChanged(() => ShortCode);
                    RaisePropertyChanged(() => ShortCode);
                }
            }
        }

        public IPolymorphicColour Colour
        {
            get => _colour;
            set
            {
                // The static Equals handles a null on either side before calling the instance
                // Equals.
                if (Equals(_colour, value))
                {
                    return;
                }
                _colour = value;
                RaisePropertyChanged(() => ValidationError);
                // Choosing any colour makes HasRecommendedSearchText false, since recommendations
                // only show while no colour is set.
                RaisePropertyChanged(() => HasRecommendedSearchText);
                RaisePropertyChanged(() => Colour);
            }
        }

        public int Order
        {
            get => _order;
            set
            {
                if (_order == value)
                {
                    return;
                }
                this._order = value;
                RaisePropertyChanged(() => Order);
            }
        }

        public ICommand RemoveCommand { get; }
        Action<AnnotationDefinitionDisplayModel> RemoveAction { get; }

        /// <summary>
        /// Builds a fresh AnnotationDefinition; the display model keeps no reference to the one it
        /// was created from.
        /// </summary>
        public AnnotationDefinition ToDefinition()
        {
            var result = new AnnotationDefinition();
            result._id = _id;
            result.Name = Name;
            result.Colour = Colour;
            // Split('/') keeps the text after the last slash, reversing the constructor's suffix
            // match. When HasPattern is false, because the picker is hidden or the pattern is
            // blank, both pattern fields are written as null even if a pattern colour is held.
            result.Pattern = HasPattern ? Pattern.Split('/').LastOrDefault() : null;
            result.PatternColour = HasPattern ? PatternColour : null;
            result.ShortCode = ShortCode;
            result.Order = Order;
            return result;
        }

        /// <summary>
        /// Returns the first failing rule or null: name, then colour, then pattern, then pattern
        /// colour. For example, Name "Clay" with Colour null gives "Please select a colour for
        /// `Clay`." The two pattern rules apply only while the picker is shown.
        /// </summary>
        public string ValidationError
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Name))
                {
                    return string.Concat("Please provide a name for the annotation.");
                }
                if (Colour == null)
                {
                    return string.Concat("Please select a colour for `", Name, "`.");
                }
                if (ShowPatternPicker && !HasPattern)
                {
                    return string.Concat("Please select a pattern for `", Name, "`.");
                }
                if (ShowPatternPicker && PatternColour == null)
                {
                    return string.Concat("Please select a pattern colour for `", Name, "`.");
                }
                return null;
            }
        }

        public bool IsDragging
        {
            get => _isDragging;
            set
            {
                if (_isDragging == value)
                {
                    return;
                }
                _isDragging = value;
                RaisePropertyChanged(() => IsDragging);
            }
        }

        public bool IsDropTarget
        {
            get => _isDropTarget;
            set
            {
                if (_isDropTarget == value)
                {
                    return;
                }
                _isDropTarget = value;
                RaisePropertyChanged(() => IsDropTarget);
            }
        }

        public bool HasRecommendedSearchText
        {
            get
            {
                // True only while no colour is chosen and at least one recommendation is
                // non-empty.
                return (!string.IsNullOrEmpty(RecommendedLithologySearchText) || !string.IsNullOrEmpty(RecommendedMineralSearchText)) && Colour == null;
            }
        }

        /// <summary>
        /// Both lists are fetched from the resolver again on every read.
        /// </summary>
        public IEnumerable<IMineralColour> Minerals => MineralColorResolver?.GetMinerals();
        public IEnumerable<ICoreLogItem> Lithologies => MineralColorResolver?.GetCoreLogItems();

        public string RecommendedLithologySearchText
        {
            get => _recommendedLithologySearchText;
            set
            {
                if (string.Equals(_recommendedLithologySearchText, value))
                {
                    return;
                }
                _recommendedLithologySearchText = value;
                RaisePropertyChanged(() => HasRecommendedSearchText);
                RaisePropertyChanged(() => RecommendedLithologySearchText);
                RaisePropertyChanged(() => RecommendedLithologySearchText);
                RaisePropertyChanged(() => HasRecommendedSearchText);
            }
        }

        public string RecommendedMineralSearchText
        {
            get => _recommendedMineralSearchText;
            set
            {
                if (string.Equals(_recommendedMineralSearchText, value))
                {
                    return;
                }
                _recommendedMineralSearchText = value;
                RaisePropertyChanged(() => HasRecommendedSearchText);
                RaisePropertyChanged(() => RecommendedMineralSearchText);
                RaisePropertyChanged(() => RecommendedMineralSearchText);
                RaisePropertyChanged(() => HasRecommendedSearchText);
            }
        }

        public CustomColourSource SelectedTab
        {
            get => _selectedTab;
            set
            {
                if (_selectedTab == value)
                {
                    return;
                }
                _selectedTab = value;
                RaisePropertyChanged(() => SelectedTab);
                RaisePropertyChanged(() => SelectedTab);
            }
        }

        /// <summary>
        /// Matches the new name against mineral and lithology titles with MatchesBelowThreshold and
        /// compares only the first entry of each result list.
        /// </summary>
        void UpdateRecommendedSearchText(string value)
        {
            // Starting from empty lists means a null resolver falls through every branch below.
            var mineralMatches = new List<StringExtension.MatchResult<IMineralColour>>();
            var lithologyMatches = new List<StringExtension.MatchResult<ICoreLogItem>>();

            if (MineralColorResolver != null)
            {
                mineralMatches = MineralColorResolver.GetMinerals()
                    .MatchesBelowThreshold(value, x => x.Title);
                lithologyMatches = MineralColorResolver.GetCoreLogItems()
                    .MatchesBelowThreshold(value, x => x.Title);
            }

            // With matches on both sides the lower NormalizedDistance picks the tab, e.g. mineral
            // 0.2 against lithology 0.3 selects Minerals; a tie goes to Lithologies because the
            // test is strict. Both recommendations are kept in this case.
            if (mineralMatches.Count > 0 && lithologyMatches.Count > 0)
            {
                if (mineralMatches[0].NormalizedDistance < lithologyMatches[0].NormalizedDistance)
                {
                    SelectedTab = CustomColourSource.Minerals;
                }
                else
                {
                    SelectedTab = CustomColourSource.Lithologies;
                }
                RecommendedMineralSearchText = mineralMatches[0].ProcessedSearchString;
                RecommendedLithologySearchText = lithologyMatches[0].ProcessedSearchString;
            }
            else if (mineralMatches.Count > 0)
            {
                // When only one side matches, the other recommendation is cleared. When neither
                // matches, no branch runs and the previous recommendations and tab remain.
                RecommendedMineralSearchText = mineralMatches[0].ProcessedSearchString;
                RecommendedLithologySearchText = null;
                SelectedTab = CustomColourSource.Minerals;
            }
            else if (lithologyMatches.Count > 0)
            {
                RecommendedLithologySearchText = lithologyMatches[0].ProcessedSearchString;
                RecommendedMineralSearchText = null;
                SelectedTab = CustomColourSource.Lithologies;
            }
        }

        /// <summary>
        /// Flips ShowColourPickers; the setter then notifies both the flag and this command.
        /// </summary>
        public ICommand ToggleColourPickersCommand => new MvxCommand(() => { ShowColourPickers = !ShowColourPickers; });

        public bool ShowColourPickers
        {
            get => _showColourPickers;
            set
            {
                if (_showColourPickers == value)
                {
                    return;
                }
                _showColourPickers = value;
                RaisePropertyChanged(() => ToggleColourPickersCommand);
                RaisePropertyChanged(() => ShowColourPickers);
            }
        }

        /// <summary>
        /// Hiding the picker keeps Pattern and PatternColour but makes HasPattern false, so
        /// ValidationError stops asking for them and ToDefinition leaves them out.
        /// </summary>
        public bool ShowPatternPicker
        {
            get => _showPatternPicker;
            set
            {
                if (_showPatternPicker == value)
                {
                    return;
                }
                _showPatternPicker = value;
                RaisePropertyChanged(() => ValidationError);
                RaisePropertyChanged(() => HasPattern);
                RaisePropertyChanged(() => ShowPatternPreview);
                RaisePropertyChanged(() => ShowPatternPicker);
                // Showing the picker with no pattern colour assigns a default HaveColour, whose
                // setter raises its own notifications; an existing colour is left as is.
                if (_showPatternPicker && PatternColour == null)
                {
                    PatternColour = new HaveColour();
                }
            }
        }

        /// <summary>
        /// Requires both a non-blank Pattern and a visible picker.
        /// </summary>
        public bool HasPattern => !string.IsNullOrWhiteSpace(Pattern) && ShowPatternPicker;

        /// <summary>
        /// Drives the preview only when there is both a usable pattern and a colour to draw it in.
        /// </summary>
        public bool ShowPatternPreview => HasPattern && PatternColour != null;

        public IPolymorphicColour PatternColour
        {
            get => _patternColour;
            set
            {
                if (Equals(_patternColour, value))
                {
                    return;
                }
                _patternColour = value;
                RaisePropertyChanged(() => ValidationError);
                RaisePropertyChanged(() => ShowPatternPreview);
                RaisePropertyChanged(() => PatternColour);
            }
        }

        public string Pattern
        {
            get => _pattern;
            set
            {
                if (string.Equals(_pattern, value))
                {
                    return;
                }
                _pattern = value;
                RaisePropertyChanged(() => HasPattern);
                RaisePropertyChanged(() => ValidationError);
                RaisePropertyChanged(() => ShowPatternPreview);
                RaisePropertyChanged(() => Pattern);
            }
        }

        /// <summary>
        /// Returns a new list on every read; the constructor's suffix match takes the first entry
        /// in this order.
        /// </summary>
        public IEnumerable<string> PatternOptions
        {
            get => new List<string>
            {
                "/Mitatix;component/Assets/LithoImages/Rock01.png",
                "/Mitatix;component/Assets/LithoImages/Rock02.png",
                "/Mitatix;component/Assets/LithoImages/Rock03.png",
                "/Mitatix;component/Assets/LithoImages/Rock04.png",
                "/Mitatix;component/Assets/LithoImages/Rock05.png",
                "/Mitatix;component/Assets/LithoImages/Rock06.png",
                "/Mitatix;component/Assets/LithoImages/Rock07.png",
                "/Mitatix;component/Assets/LithoImages/Rock08.png",
                "/Mitatix;component/Assets/LithoImages/Rock09.png",
                "/Mitatix;component/Assets/LithoImages/Rock10.png",
                "/Mitatix;component/Assets/LithoImages/Rock11.png",
                "/Mitatix;component/Assets/LithoImages/Rock12.png",
                "/Mitatix;component/Assets/LithoImages/Rock13.png",
                "/Mitatix;component/Assets/LithoImages/Rock14.png",
                "/Mitatix;component/Assets/LithoImages/Rock15.png",
                "/Mitatix;component/Assets/LithoImages/Rock16.png",
                "/Mitatix;component/Assets/LithoImages/Rock17.png",
                "/Mitatix;component/Assets/LithoImages/Rock18.png",
                "/Mitatix;component/Assets/LithoImages/Rock19.png",
                "/Mitatix;component/Assets/LithoImages/Rock20.png",
                "/Mitatix;component/Assets/LithoImages/Rock21.png",
                "/Mitatix;component/Assets/LithoImages/Rock22.png",
                "/Mitatix;component/Assets/LithoImages/Rock23.png",
                "/Mitatix;component/Assets/LithoImages/Rock24.png",
                "/Mitatix;component/Assets/LithoImages/Rock25.png",
                "/Mitatix;component/Assets/LithoImages/Rock26.png",
                "/Mitatix;component/Assets/LithoImages/Rock27.png",
                "/Mitatix;component/Assets/LithoImages/Rock28.png",
                "/Mitatix;component/Assets/LithoImages/Rock29.png",
                "/Mitatix;component/Assets/LithoImages/Rock30.png",
                "/Mitatix;component/Assets/LithoImages/Rock31.png",
                "/Mitatix;component/Assets/LithoImages/Rock32.png",
                "/Mitatix;component/Assets/LithoImages/Rock33.png",
                "/Mitatix;component/Assets/LithoImages/Rock34.png",
                "/Mitatix;component/Assets/LithoImages/Rock35.png",
                "/Mitatix;component/Assets/LithoImages/Rock36.png",
                "/Mitatix;component/Assets/LithoImages/Rock37.png",
                "/Mitatix;component/Assets/LithoImages/Rock38.png",
                "/Mitatix;component/Assets/LithoImages/Rock39.png",
                "/Mitatix;component/Assets/LithoImages/Rock40.png",
                "/Mitatix;component/Assets/LithoImages/Rock41.png",
                "/Mitatix;component/Assets/LithoImages/Rock42.png",
                "/Mitatix;component/Assets/LithoImages/Rock43.png",
                "/Mitatix;component/Assets/LithoImages/Rock44.png",
                "/Mitatix;component/Assets/LithoImages/Rock45.png",
                "/Mitatix;component/Assets/LithoImages/Rock46.png",
                "/Mitatix;component/Assets/LithoImages/Rock47.png",
                "/Mitatix;component/Assets/LithoImages/Rock48.png",
                "/Mitatix;component/Assets/LithoImages/Rock49.png",
                "/Mitatix;component/Assets/LithoImages/Rock50.png"
            };
        }
    }
}
