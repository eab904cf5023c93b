using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App
{
    /// <summary>
    /// The stand-in presenter (which prints and records what is shown) plus what the desktop
    /// shell's views did with their view models: a page shown resumes its view model, which then
    /// follows the store, and pauses the page it covers, except the dashboard, the shell window that
    /// hosts the other pages and stays live under them; a dialog shown resumes its view model; a
    /// view model closed is closed, and the page below it, when it was on top, resumes.
    /// </summary>
    public class ShellPresenter : MvxViewPresenter
    {
        private readonly List<IMvxViewModel> _pages = new List<IMvxViewModel>();

        public override void Show(IMvxViewModel viewModel, MvxViewModelRequest request)
        {
            base.Show(viewModel, request);
            var covered = _pages.LastOrDefault();
            _pages.Add(viewModel);
            if (!(covered is MainDashboardViewModel))
            {
                (covered as IPausable)?.OnPause();
            }
            (viewModel as IPausable)?.OnResume();
        }

        public override void Close(IMvxViewModel viewModel)
        {
            base.Close(viewModel);
            var wasOnTop = _pages.LastOrDefault() == viewModel;
            _pages.Remove(viewModel);
            (viewModel as IPausable)?.OnClose();
            if (wasOnTop)
            {
                (_pages.LastOrDefault() as IPausable)?.OnResume();
            }
        }

        public override void ChangePresentation(MvxPresentationHint hint)
        {
            base.ChangePresentation(hint);
            ((hint as MvxDialogHint)?.ViewModelToPresent as IPausable)?.OnResume();
        }
    }
}
