/*
 * Collects a depth range from the user. Accepting publishes it as a RangeSpecifiedEvent through
 * the MvvmCross messenger and closes; cancelling just closes.
 */
using System.Windows.Input;
using Mitatix.App.Common.MvxMessages;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.ViewModels
{
	public class SpecifyDepthViewModel : MvxViewModel
	{
		private readonly IMvxMessenger _messenger;

		public int RangeStart { get; set; }
		public int RangeEnd { get; set; }

		public SpecifyDepthViewModel(IMvxMessenger messenger)
		{
			_messenger = messenger;
		}

		public ICommand CancelCommand => new MvxCommand(RangeCanceled);
		public ICommand AcceptCommand => new MvxCommand(RangeAccepted);

		void RangeAccepted()
		{
			// The range is published as entered, with no check that RangeStart is below RangeEnd.
			var message = new RangeSpecifiedEvent(this, RangeStart, RangeEnd);
			_messenger.Publish(message);
			Close(this);
		}

		void RangeCanceled()
		{
			Close(this);
		}
	}
}
