/*
 * Wraps a core-log rock type in a bindable editing model. The constructor copies fields from an
 * ICoreLogItem and keeps that item for dirty checks. Each setter raises change notifications for
 * itself and for any property derived from it, such as DisplayName, IsDirty, DidOverride,
 * AsOverride and WpfImagePath. Pattern, PatternPath and SelectedForeground update one another:
 * PatternPath holds a full entry from PatternPaths, while Pattern holds only its file name. When
 * GlobalValue is set, DidOverride and AsOverride compare the current values against it.
 * EditableCsvRockType extends the model for an entry that may match several candidate rock types,
 * and exports whichever candidate is selected instead of its own fields.
 */
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using IXTADOR.Shared.Services.General.Parsing;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Core.ViewModels;
using System.Collections.ObjectModel;
using System;


namespace Mitatix.App.Common.Components.ReportManagement.Imports
{
    /// <summary>
    /// With Solid selected, Pattern is cleared. With Pattern selected, Pattern is restored from
    /// PatternPath and ShowForegroundPicker becomes true.
    /// </summary>
    public enum ForegroundOptions
    {
        Solid,
        Pattern
    }

    /// <summary>
    /// Implements ICoreLogItem over its own fields. The item passed in is read again only by
    /// IsDirty.
    /// </summary>
    public class EditableRockType : MvxNotifyPropertyChanged, ICoreLogItem, IPolymorphicJsonObject
    {
        /// <summary>
        /// The item given to the constructor, never reassigned. IsDirty compares against it, and
        /// the parameterless constructor leaves it null.
        /// </summary>
        private readonly ICoreLogItem _internal;
        private bool _selected;
        private ForegroundOptions _selectedForeground;
        private IHaveColour _recommendedColour;
        private string _identifier;
        private string _title;
        private string _shortCode;
        private string _schema;
        private bool _visible;
        private bool _isHighlighting;
        private string _patternPath;

        /// <summary>
        /// Fifty asset paths shared by every instance through PatternOptions. Pattern is the last
        /// '/' segment of one of these, and the code matches it back to its entry with EndsWith.
        /// </summary>
        public static IEnumerable<string> PatternPaths = new List<string>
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
            "/Mitatix;component/Assets/LithoImages/Rock50.png",
        };

        public override string ToString() => DisplayName;

        /// <summary>
        /// Example: Title "Granite" and ShortCode "GR" give "Granite (GR)". A null, empty or
        /// whitespace ShortCode gives just the Title.
        /// </summary>
        public string DisplayName => !string.IsNullOrWhiteSpace(ShortCode) ? $"{Title} ({ShortCode})" : Title;

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                // Assigning an equal value returns early, so no notification is raised for a
                // no-op. Every setter below uses the same guard.
                if (_selected == value) return;
                _selected = value;
                RaisePropertyChanged(() => Selected);
            }
        }

        public ForegroundOptions SelectedForeground
        {
            get
            {
                return _selectedForeground;
            }
            set
            {
                if (_selectedForeground == value) return;
                _selectedForeground = value;
                // both of these might have changed from the one assignment!
                RaisePropertyChanged(() => ShowForegroundPicker);
                RaisePropertyChanged(() => SelectedForeground);

                // Switching to Solid clears Pattern. Switching to Pattern restores the file name
                // from PatternPath, e.g. "/Mitatix;component/Assets/LithoImages/Rock07.png" gives
                // "Rock07.png".
                if (PatternPath == null)
                {
                    // does nothing, can happen during construction
                }
                else if (!ShowForegroundPicker)
                {
                    // _patternPath is left as it is, so switching back to Pattern restores the
                    // same file.
                    Pattern = null;
                }
                else
                {
                    Pattern = PatternPath.Split('/').LastOrDefault();
                }
            }
        }

        public IHaveColour RecommendedColour
        {
            get
            {
                return _recommendedColour;
            }
            set
            {
                if (Equals(_recommendedColour, value)) return;
                _recommendedColour = value;
                RaisePropertyChanged(() => RecommendedColour);
            }
        }

        /// <summary>
        /// Has no backing field, so only the SelectedForeground setter announces changes to it.
        /// </summary>
        public bool ShowForegroundPicker => SelectedForeground == ForegroundOptions.Pattern;

        /// <summary>
        /// Copied from toEdit._id in the constructor and written unchanged into both export
        /// methods.
        /// </summary>
        public string _id
        {
            get
            {
                return _identifier;
            }
            set
            {
                // The static string.Equals compares ordinally and accepts nulls, so assigning null
                // over null is skipped.
                if (string.Equals(_identifier, value)) return;
                _identifier = value;
                RaisePropertyChanged(() => _id);
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (string.Equals(_title, value)) return;
                _title = value;
                // DisplayName is computed, so a change to Title or ShortCode must announce
                // DisplayName as well.
                RaisePropertyChanged(() => DisplayName);
                RaisePropertyChanged(() => Title);
            }
        }

        public string ShortCode
        {
            get
            {
                return _shortCode;
            }
            set
            {
                if (string.Equals(_shortCode, value)) return;
                _shortCode = value;
                RaisePropertyChanged(() => DisplayName);
                RaisePropertyChanged(() => ShortCode);
            }
        }

        /// <summary>
        /// Stored as an int. A change re-evaluates IsDirty, DidOverride and AsOverride, because all
        /// three compare the colour and pattern fields.
        /// </summary>
        public virtual int BaseColour
        {
            get
            {
                return _baseColour;
            }
            set
            {
                if (_baseColour == value) return;
                _baseColour = value;
                RaisePropertyChanged(() => IsDirty);
                RaisePropertyChanged(() => DidOverride);
                RaisePropertyChanged(() => AsOverride);
                RaisePropertyChanged(() => BaseColour);
            }
        }

        public virtual int PatternColour
        {
            get
            {
                return _patternColour;
            }
            set
            {
                if (_patternColour == value) return;
                _patternColour = value;
                RaisePropertyChanged(() => IsDirty);
                RaisePropertyChanged(() => DidOverride);
                RaisePropertyChanged(() => AsOverride);
                RaisePropertyChanged(() => PatternColour);
            }
        }

        /// <summary>
        /// Holds a file name only, e.g. "Rock07.png". Setting it updates WpfImagePath but leaves
        /// PatternPath unchanged.
        /// </summary>
        public virtual string Pattern
        {
            get
            {
                return _pattern;
            }
            set
            {
                if (string.Equals(_pattern, value)) return;
                _pattern = value;
                RaisePropertyChanged(() => WpfImagePath);
                RaisePropertyChanged(() => IsDirty);
                RaisePropertyChanged(() => DidOverride);
                RaisePropertyChanged(() => AsOverride);
                RaisePropertyChanged(() => Pattern);
            }
        }

        /// <summary>
        /// This instance's own Visible takes no part in IsDirty or DidOverride. DidOverride reads
        /// GlobalValue.Visible instead.
        /// </summary>
        public virtual bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                if (_visible == value) return;
                _visible = value;
                RaisePropertyChanged(() => Visible);
            }
        }

        public virtual string Schema
        {
            get
            {
                return _schema;
            }
            set
            {
                if (string.Equals(_schema, value)) return;
                _schema = value;
                RaisePropertyChanged(() => Schema);
            }
        }

        /// <summary>
        /// Example: Pattern "Rock07.png" gives "/Mitatix;component/Assets/LithoImages/Rock07.png",
        /// which is the same string as the matching PatternPaths entry. A null Pattern gives null.
        /// </summary>
        public string WpfImagePath => Pattern != null ? "/Mitatix;component/Assets/LithoImages/" + Pattern : null;

        public bool IsHighlighting
        {
            get
            {
                return _isHighlighting;
            }
            set
            {
                if (_isHighlighting == value) return;
                _isHighlighting = value;
                RaisePropertyChanged(() => IsHighlighting);
            }
        }

        public bool AddToSchema
        {
            get
            {
                return _addToSchema;
            }
            set
            {
                if (_addToSchema == value) return;
                _addToSchema = value;
                RaisePropertyChanged(() => AddToSchema);
            }
        }

        /// <summary>
        /// Returns the same shared static list for every instance.
        /// </summary>
        public IEnumerable<string> PatternOptions => PatternPaths;

        /// <summary>
        /// Normally set to a full PatternPaths entry. Its setter pushes the file name into Pattern.
        /// </summary>
        public string PatternPath
        {
            get
            {
                return _patternPath;
            }
            set
            {
                if (string.Equals(_patternPath, value)) return;

                _patternPath = value;
                RaisePropertyChanged(() => PatternPath);
                if (_patternPath == null)
                {
                    // Clearing the path clears the file name too.
                    Pattern = null;
                }
                else if (_patternPath == Pattern)
                {
                    // Reached when a bare file name equal to Pattern is assigned. Example:
                    // "Rock07.png" is replaced by the entry ending with it. The field is written
                    // directly, so the setter does not run again. If no entry matches, the path
                    // becomes null while Pattern keeps its value.
                    _patternPath = PatternOptions.FirstOrDefault(x => x.EndsWith(Pattern));
                    // Raised a second time because the field changed after the first notification.
                    RaisePropertyChanged(() => PatternPath);
                }
                else
                {
                    // The last '/' segment becomes Pattern, e.g. ".../Rock12.png" sets
                    // "Rock12.png". A value with no '/' is taken whole.
                    Pattern = value.Split('/').LastOrDefault();
                }
            }
        }

        #region public bool NotUsed

        private bool _notUsed;

        public bool NotUsed
        {
            get
            {
                return _notUsed;
            }
            set
            {
                if (_notUsed == value) return;
                _notUsed = value;
                RaisePropertyChanged(() => NotUsed);
            }
        }

        #endregion

        private int _baseColour;
        private int _patternColour;
        private string _pattern;

        /// <summary>
        /// Type tag exposed through ObjectType. Nothing in EditableCsvRockType changes it, so
        /// instances of that class carry the same default.
        /// </summary>
        private string _objectType = "EditableRockType";
        public string ObjectType
        {
            get
            {
                return _objectType;
            }
            set
            {
                if (string.Equals(_objectType, value, StringComparison.Ordinal)) return;
                _objectType = value;
                RaisePropertyChanged(() => ObjectType);
            }
        }

        #region public ICoreLogItem GlobalValue

        private ICoreLogItem _globalValue;
        private bool _addToSchema;

        /// <summary>
        /// The reference values that overrides are measured against. Null means AsOverride copies
        /// every field and DidOverride is false.
        /// </summary>
        public ICoreLogItem GlobalValue
        {
            get
            {
                return _globalValue;
            }
            set
            {
                if (Equals(_globalValue, value)) return;
                _globalValue = value;
                RaisePropertyChanged(() => DidOverride);
                RaisePropertyChanged(() => AsOverride);
                RaisePropertyChanged(() => GlobalValue);
            }
        }

        /// <summary>
        /// Only BaseColour, Pattern and PatternColour count toward this. Edits to Title, ShortCode
        /// or Visible leave it false.
        /// </summary>
        public bool IsDirty => BaseColour != _internal.BaseColour || Pattern != _internal.Pattern || PatternColour != _internal.PatternColour;

        /// <summary>
        /// True only when a GlobalValue is set and either the global item is hidden or one of the
        /// three appearance fields differs. Example: identical colours and pattern with
        /// GlobalValue.Visible false still count as overridden.
        /// </summary>
        public bool DidOverride =>
            GlobalValue != null
            && (
                !GlobalValue.Visible
                || BaseColour != GlobalValue.BaseColour
                || Pattern != GlobalValue.Pattern
                || PatternColour != GlobalValue.PatternColour
            );

        /// <summary>
        /// Without a GlobalValue, all three fields are copied. With one, only the fields that
        /// differ are set and the rest keep CoreLogItemOverride's defaults. Example: if only
        /// BaseColour differs, only BaseColour is set. Visibility is never included, even though it
        /// affects DidOverride.
        /// </summary>
        public CoreLogItemOverride AsOverride
        {
            get
            {
                if(GlobalValue == null)
                {
                    return new CoreLogItemOverride
                    {
                        BaseColour = BaseColour,
                        PatternColour = PatternColour,
                        Pattern = Pattern
                    };
                }

                var result = new CoreLogItemOverride();

                if(BaseColour != GlobalValue.BaseColour)
                {
                    result.BaseColour = BaseColour;
                }

                if (PatternColour != GlobalValue.PatternColour)
                {
                    result.PatternColour = PatternColour;
                }

                if (Pattern != GlobalValue.Pattern)
                {
                    result.Pattern = Pattern;
                }

                return result;
            }
        } 

        #endregion

        

        /// <summary>
        /// Copies each field through its setter, so every guard and notification runs as it would
        /// for a user edit.
        /// </summary>
        public EditableRockType(ICoreLogItem toEdit)
        {
            _internal = toEdit;

            _id = toEdit._id;
            Title = toEdit.Title;
            ShortCode = toEdit.ShortCode;
            BaseColour = toEdit.BaseColour;
            Pattern = toEdit.Pattern;
            PatternColour = toEdit.PatternColour;
            Visible = toEdit.Visible;


            // the order between these two sections matters a lot
            SelectedForeground = toEdit.Pattern == null ? ForegroundOptions.Solid : ForegroundOptions.Pattern;
            // At this point SelectedForeground has already run with PatternPath still null, so it
            // did not touch the copied Pattern. Here the file name is resolved to its full entry,
            // e.g. "Rock07.png" becomes ".../Rock07.png". The setter's else branch then reassigns
            // the same Pattern, which is a no-op. A name with no matching entry gives null, as
            // does a null Pattern.
            PatternPath = toEdit.Pattern != null
                ? PatternPaths.FirstOrDefault(x => x.EndsWith(toEdit.Pattern))
                : null;
            if (PatternPath == null)
            {
                // Seeds the field directly, bypassing the setter, so Pattern stays as copied. A
                // later switch to Pattern then selects the first entry, "Rock01.png".
                _patternPath = PatternOptions.FirstOrDefault();
            }
        }

        /// <summary>
        /// Leaves every field at its default, including a null _internal, which IsDirty reads.
        /// </summary>
        public EditableRockType() { }

        /// <summary>
        /// Exports the id, names and appearance only. Visible, Schema and selection state are not
        /// carried over. The method is virtual so the CSV subclass can export its selected
        /// candidate instead.
        /// </summary>
        public virtual CoreLogItemDTO AsCoreLogItem()
        {
            return new CoreLogItemDTO
            {
                _id = _id,
                Title = Title,
                ShortCode = ShortCode,
                BaseColour = BaseColour,
                Pattern = Pattern,
                PatternColour = PatternColour
            };
        }

        /// <summary>
        /// Carries the same six fields as AsCoreLogItem, but into a RockType.
        /// </summary>
        public virtual RockType AsRockType()
        {
            return new RockType
            {
                _id = _id,
                Title = Title,
                ShortCode = ShortCode,
                BaseColour = BaseColour,
                Pattern = Pattern,
                PatternColour = PatternColour
            };
        }
    }

    /// <summary>
    /// Its inherited fields mirror the first candidate, but the exports read SelectedFromRockType.
    /// That selection is null when several candidates exist, until one is chosen.
    /// </summary>
    public class EditableCsvRockType : EditableRockType
    {
        /// <summary>
        /// The candidate rock types. The first is added by the base constructor chain and the rest
        /// by the four-argument constructor.
        /// </summary>
        private ObservableCollection<EditableRockType> _editableTypes = new ObservableCollection<EditableRockType>();
        private EditableRockType _selectedRockType;

        public ObservableCollection<EditableRockType> EditableTypes
        {
            get
            {
                return _editableTypes;
            }
            set
            {
                if (Equals(_editableTypes, value)) return;
                _editableTypes = value;
                RaisePropertyChanged(() => CanChange);
                RaisePropertyChanged(() => EditableTypes);
            }
        }

        public EditableRockType SelectedFromRockType
        {
            get
            {
                return _selectedRockType;
            }
            set
            {
                // The class defines no == operator, so this compares references.
                if (_selectedRockType == value) return;
                _selectedRockType = value;
                RaisePropertyChanged(() => SelectedFromRockType);
                // Notifies the callback from the four-argument constructor. Instances built with
                // the three-argument constructor have none.
                OnChange?.Invoke();
            }
        }

        /// <summary>
        /// True only with two or more candidates. The single-candidate constructor leaves exactly
        /// one.
        /// </summary>
        public bool CanChange => EditableTypes.Count > 1;

        /// <summary>
        /// Sets the selection through the field, so no change notification or callback fires during
        /// construction.
        /// </summary>
        public EditableCsvRockType(string key, string title, EditableRockType toEdit) : base(toEdit)
        {
            CsvKey = key;
            CsvTitle = title;
            EditableTypes.Add(toEdit);
            _selectedRockType = toEdit;
        }

        /// <summary>
        /// Needs at least one candidate, because First() throws on an empty sequence. The sequence
        /// is enumerated twice, by First and by Skip.
        /// </summary>
        public EditableCsvRockType(string key, string title, IEnumerable<EditableRockType> possibleMatches, Action onChange) : this(key, title, possibleMatches.First())
        {
            // Any second candidate clears both the selection and the displayed Title, so a choice
            // must be made. Later iterations repeat the same assignments with the same result.
            foreach (var option in possibleMatches.Skip(1))
            {
                EditableTypes.Add(option);
                _selectedRockType = null;
                Title = null;
            }

            // Assigned after the loop, so the callback exists only once construction is finished.
            OnChange = onChange;
        }

        private Action OnChange { get; }

        /// <summary>
        /// Set once by the constructor and not used by either export.
        /// </summary>
        public string CsvKey { get; }

        public string CsvTitle { get; }

        /// <summary>
        /// Exports the chosen candidate's fields, not this object's own. Edits made to this
        /// instance's colours or pattern do not appear in the result.
        /// </summary>
        public override CoreLogItemDTO AsCoreLogItem()
        {
            return new CoreLogItemDTO
            {
                _id = _selectedRockType._id,
                Title = _selectedRockType.Title,
                ShortCode = _selectedRockType.ShortCode,
                BaseColour = _selectedRockType.BaseColour,
                Pattern = _selectedRockType.Pattern,
                PatternColour = _selectedRockType.PatternColour,
            };
        }

        /// <summary>
        /// Same source as AsCoreLogItem: the selected candidate, not this instance.
        /// </summary>
        public override RockType AsRockType()
        {
            return new RockType
            {
                _id = _selectedRockType._id,
                Title = _selectedRockType.Title,
                ShortCode = _selectedRockType.ShortCode,
                BaseColour = _selectedRockType.BaseColour,
                Pattern = _selectedRockType.Pattern,
                PatternColour = _selectedRockType.PatternColour,
            };
        }
    }
}
