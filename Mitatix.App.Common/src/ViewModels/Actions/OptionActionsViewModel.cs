/*
 * Exposes a fixed set of option actions with one selected. Selecting an option through the
 * property runs that option's action. Selecting by index only updates the selection and notifies,
 * without running any action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.ViewModels.Actions
{
	public class OptionActionsViewModel : MvxViewModel
	{
		private OptionAction _selectedOption;

		/// <summary>
		/// The initial selection is stored as given; it is not checked against the options and its
		/// action is not run.
		/// </summary>
		public OptionActionsViewModel(OptionAction selectedAction, params OptionAction[] options)
		{
			_selectedOption = selectedAction;
			Options = options;
		}

		public IEnumerable<OptionAction> Options { get; }

		public OptionAction SelectedOption
		{
			get { return _selectedOption; }
			set {
				if (Equals(_selectedOption, value)) {
					return;
				}
				// Assigning null leaves the current selection unchanged and raises nothing.
				if (value == null) {
				}
				else if (_selectedOption != value) {
					_selectedOption = value;
					RaisePropertyChanged(() => SelectedOption);
					// Runs only after the new selection is stored and announced, so the action
					// sees the updated SelectedOption.
					_selectedOption.Action();
				}
			}
		}

		/// <summary>
		/// An index at or past the end of the options is ignored. For options A and B, index 1
		/// selects B and notifies, but B's action is not run.
		/// </summary>
		public void SetSelectedIndex(int index)
		{
			var options = Options.ToList();
			if (options.Count <= index) {
				return;
			}
			var newValue = options[index];
			if (_selectedOption == newValue) {
				return;
			}
			_selectedOption = newValue;
			RaisePropertyChanged(() => SelectedOption);
		}

		public class OptionAction
		{
			public OptionAction(string imagePath, Action action, string hint = null, string description = null)
			{
				ImagePath = imagePath;
				Action = action;
				Hint = hint;
				Description = description;
			}

			public string ImagePath { get; }
			public string Description { get; }

			public Action Action { get; }
			public string Hint { get; }

			public bool HasHint => !string.IsNullOrWhiteSpace(Hint);
			public bool HasDescription => !string.IsNullOrWhiteSpace(Description);
		}
	}
}
