/*
 * Exposes a bindable action: a command with a name, an enabled flag and a primary flag. Each
 * setter stores a new value and raises a property-changed notification, and does nothing when the
 * value is unchanged.
 */
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.ViewModels.Actions
{
	public class ActionViewModel : MvxViewModel, ICanEnable
	{
		private IMvxCommand _command;
		private bool _isEnabled;
		private bool _isPrimary;
		private string _name;

		public IMvxCommand Command
		{
			get { return _command; }
			set {
				// Equals compares commands by reference unless the command type overrides it, so
				// the same instance raises no notification.
				if (Equals(_command, value)) {
					return;
				}
				_command = value;
				RaisePropertyChanged(() => Command);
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

		public bool IsPrimary
		{
			get { return _isPrimary; }
			set {
				if (_isPrimary == value) {
					return;
				}
				_isPrimary = value;
				RaisePropertyChanged(() => IsPrimary);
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
	}
}
