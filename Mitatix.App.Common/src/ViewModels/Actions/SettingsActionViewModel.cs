/*
 * Exposes a bindable settings action: a command, a label, an icon name and an enabled flag. Each
 * setter notifies only when the value changes. The icon has a default name until it is set.
 */
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.ViewModels.Actions
{
	public class SettingsActionViewModel : MvxViewModel, ICanEnable
	{
		private IMvxCommand _command;
		private bool _isEnabled;
		private string _label;

		public IMvxCommand Command
		{
			get { return _command; }
			set {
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

		public string Label
		{
			get { return _label; }
			set {
				if (_label == value) {
					return;
				}
				_label = value;
				RaisePropertyChanged(() => Label);
			}
		}

		public string Icon
		{
			get { return _icon; }
			set {
				if (_icon == value) {
					return;
				}
				_icon = value;
				RaisePropertyChanged(() => Icon);
			}
		}

		/// <summary>
		/// Default icon name, used until Icon is assigned.
		/// </summary>
		private string _icon = "SettingsOutline";
	}

	/// <summary>
	/// Adds nothing to its base, so it differs only by its type.
	/// </summary>
	public class CloseActionViewModel : SettingsActionViewModel
	{
	}
}
