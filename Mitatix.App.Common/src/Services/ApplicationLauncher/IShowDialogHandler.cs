/*
 * Shared base for the launch handlers: it shows a dialog for a given MvvmCross view model.
 */
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Services.ApplicationLauncher
{
    public interface IShowDialogHandler
    {
        void ShowDialog(IMvxViewModel viewModel);
    }
}
