/*
 * Describes a collapsible panel for binding: title, expanded flag, content view model and a
 * delegate that performs panel operations. The toggle and full-screen commands are built anew on
 * every read and pass the panel to the delegate. Full screen also tells the content view model how
 * to restore the view, when that view model supports it.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.ViewModels
{
	public class PanelDisplayModel : MvxNotifyPropertyChanged
	{
		private IPanelDelegate _delegate;
		private bool _isExpaned;
		private string _title;
		private object _viewModel;

		public PanelDisplayModel()
		{
			// Panels start expanded.
			IsExpanded = true;
		}

		public IPanelDelegate Delegate
		{
			get { return _delegate; }
			set {
				if (Equals(_delegate, value)) {
					return;
				}
				_delegate = value;
				// Both commands read Delegate when they run, so announcing them makes bindings
				// fetch fresh instances after a new delegate is set.
				RaisePropertyChanged(() => ToggleVisibility);
				RaisePropertyChanged(() => FullScreenCommand);
				RaisePropertyChanged(() => Delegate);
			}
		}

		public bool IsExpanded
		{
			get { return _isExpaned; }
			set {
				if (_isExpaned == value) {
					return;
				}
				_isExpaned = value;
				RaisePropertyChanged(() => IsExpanded);
				RaisePropertyChanged(() => IsExpanded);
			}
		}

		public string Title
		{
			get { return _title; }
			set {
				if (string.Equals(_title, value, StringComparison.Ordinal)) {
					return;
				}
				_title = value;
				RaisePropertyChanged(() => Title);
			}
		}

		public MvxCommand ToggleVisibility
		{
			get
			{

				return new MvxCommand(() => {
					// Delegate is read when the command executes, not when the command is built.
					Delegate.ToggleVisibility(this);
				});
			}
		}

		public ICommand FullScreenCommand
		{
			get {
				// Does nothing while no delegate is set.
				return new MvxCommand(() => {
					if (Delegate == null)
						return;

					Delegate.ShowFullScreen(this);

					// Content view models that do not implement IFullscreenableViewModel only get
					// the delegate's full-screen call.
					var fscreenable =
						ViewModel as IFullscreenableViewModel;

					if (fscreenable?.FullScreenCommand != null) {
						// The lambda reads Delegate when it runs, so it restores through whatever
						// delegate is set at that time.
						Action restoreAction = () => {
							Delegate.RestoreView();
						};
						fscreenable.FullScreenCommand.Execute(restoreAction);
					}
				});
			}
		}

		public object ViewModel
		{
			get { return _viewModel; }
			set {
				if (Equals(_viewModel, value))
					return;
				_viewModel = value;
				RaisePropertyChanged(() => FullScreenCommand);
				RaisePropertyChanged(() => ViewModel);
			}
		}
	}
}
