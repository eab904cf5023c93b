/*
 * Exposes a bindable checkbox-like action with name, hint, enabled flag and a callback. Each
 * setter notifies only on a real change. Changing IsChecked also runs the Checked callback with
 * the new value, unless ChangeCheckedWithoutNotify is used.
 */
using System;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.ViewModels.Actions
{
	public class CheckActionViewModel : MvxViewModel, ICanEnable
	{
		private string _hint;
		private bool _isChecked;
		private bool _isEnabled;
		private string _name;
		private Action<bool> _checked;

		public string Hint
		{
			get { return _hint; }
			set {
				if (_hint == value) {
					return;
				}
				_hint = value;
				RaisePropertyChanged(() => Hint);
			}
		}

		public bool IsChecked
		{
			get { return _isChecked; }
			set {
				if (_isChecked == value) {
					return;
				}
				_isChecked = value;
				RaisePropertyChanged(() => IsChecked);
				// Runs after the property notification, and only when the value actually changed.
				Checked?.Invoke(_isChecked);
			} 
		}

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set {
				if (_isEnabled == value) {
					return;
				}
				_isEnabled = value;
				RaisePropertyChanged(() => IsEnabled);
			}
		}

		public string Name
		{
			get { return _name; }
			set {
				if (_name == value) {
					return;
				}
				_name = value;
				RaisePropertyChanged(() => Name);
			}
		}

		public Action<bool> Checked
		{
			get { return _checked; }
			set {
				if (Equals(_checked, value)) {
					return;
				}
				_checked = value;
				RaisePropertyChanged(() => Checked);
			}
		}

		/// <summary>
		/// Detaches the callback for the duration, so the IsChecked notification still goes out but
		/// the callback does not run. The Checked property itself raises change notifications when
		/// it is cleared and restored, unless it was already null.
		/// </summary>
		public void ChangeCheckedWithoutNotify(bool check)
		{
			var getter = Checked;
			Checked = null;
			IsChecked = check;
			Checked = getter;
		}
	}
}
