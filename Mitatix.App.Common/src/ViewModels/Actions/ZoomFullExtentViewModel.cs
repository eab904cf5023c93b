/*
 * Exposes a bindable command and enabled flag that raise change notifications only on real
 * changes.
 */
using System.Windows.Input;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.ViewModels.Actions
{
	public class ZoomFullExtentViewModel : MvxViewModel, ICanEnable
	{
		/// <summary>
		/// Typed as ICommand, so any command implementation can be assigned.
		/// </summary>
		private ICommand _command;
		private bool _isEnabled;

		public ICommand Command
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
	}
}
