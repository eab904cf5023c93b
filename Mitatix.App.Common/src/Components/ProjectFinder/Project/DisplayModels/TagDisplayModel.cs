/*
 * Represents a named, typed tag that can be toggled and that tracks the ids of the items carrying
 * it. Toggling flips Selected before calling the owner's callback, and a case-insensitive name
 * match needs at least three characters of input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels
{
    public class TagDisplayModel : MvxNotifyPropertyChanged
    {
        #region Fields
        private readonly Action<TagDisplayModel> _selected;
        private readonly HashSet<string> _taggedItems;
        private bool _selectedBool;
        #endregion

        public TagDisplayModel(string name, string type, Action<TagDisplayModel> selected, IEnumerable<string> taggedItems = null)
        {
            Name = name;
            Type = type;
            _selected = selected;
            // The ids go into a new HashSet, so duplicates collapse, and AddTaggedItem with an id
            // already present has no effect.
            _taggedItems = taggedItems == null ? new HashSet<string>() : new HashSet<string>(taggedItems);
            SelectCommand = new MvxCommand(() =>
            {
                // Selected is flipped before the callback runs, so the callback sees the new
                // state; a null callback just skips the notification to the owner.
                Selected = !Selected;
                _selected?.Invoke(this);
            });
        }

        /// <summary>
        /// Joins type and name with a colon, so type "rock" and name "core" give "rock:core".
        /// </summary>
        public string FullName => Type + ":" + Name;
        public string Name { get; }
        public string Type { get; }
        public bool Selected
        {
            get { return _selectedBool; }
            set
            {
                if (_selectedBool == value)
                {
                    return;
                }
                _selectedBool = value;
                RaisePropertyChanged(() => Selected);
            }
        }
        public ICommand SelectCommand { get; }
        public IEnumerable<string> TaggedItems => _taggedItems.AsEnumerable();

        public void AddTaggedItem(string itemId)
        {
            _taggedItems.Add(itemId);
        }

        public bool Matches(string input)
        {
            // Inputs under three characters never match, so "co" returns false while "cor" matches
            // a name "Core" regardless of case.
            if (string.IsNullOrWhiteSpace(input) || Name == null || input.Length < 3)
            {
                return false;
            }
            return Name.IndexOf(input, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
