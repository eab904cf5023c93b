/*
 * A view model that offers commands to enter full screen and to finish.
 */
using System.Windows.Input;

namespace Mitatix.App.Common.ViewModels
{
    public interface IFullscreenableViewModel
    {
        ICommand FullScreenCommand { get; }
        ICommand DoneCommand { get; }
    }
}
