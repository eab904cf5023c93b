/*
 * Backs the report configuration menu. Each read of BoreholeItemsContainer looks up the current
 * container again and raises a change notification when the instance has changed. Its commands act
 * on that container: one resets the zoom, and the two focus commands share one handler that flips
 * depth focus by dispatching a message.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class ReportConfigurationMenuViewModel : MvxViewModel
    {
        private BoreholeItemsContainerViewModel _boreholeItemsContainerViewModel;

        public BoreholeItemsContainerViewModel BoreholeItemsContainer
        {
            get
            {
                // The container is looked up on every read, not cached once, so the menu follows
                // whichever container is current and notifies bindings when it is a new instance.
                var viewModel = BoreholeItemsContainerViewModel.GetCurrent();

                if (_boreholeItemsContainerViewModel != viewModel)
                {
                    _boreholeItemsContainerViewModel = viewModel;
                    RaisePropertyChanged(() => BoreholeItemsContainer);
                }

                return _boreholeItemsContainerViewModel;
            }
        }

        public System.Windows.Input.ICommand ZoomToFullExtentCommand
        {
            get
            {
                // Each read builds a new command, and a missing container turns it into a no-op.
                return new MvxCommand(() =>
                {
                    BoreholeItemsContainer?.ResetZoom();
                });
            }
        }

        public System.Windows.Input.ICommand FocusDepthCommand
        {
            get
            {
                // The focus and unfocus commands run the same toggle, so either one flips the
                // current state.
                return new MvxCommand(ToggleReportFocus);
            }
        }

        public System.Windows.Input.ICommand UnfocusDepthCommand
        {
            get
            {
                return new MvxCommand(ToggleReportFocus);
            }
        }

        private void ToggleReportFocus()
        {
            if (BoreholeItemsContainer == null)
                return;

            // The message carries the inverse of the current focus, so a container with
            // DepthIsFocused false gets a request to limit the display to the image depth.
            BoreholeItemsContainer.Dispatch(
                new LimitToImageDisplayDepthMessage(!BoreholeItemsContainer.DepthIsFocused));
        }
    }
}
