/*
 * Launch-time operations, each run through a handler the caller supplies. Every handler type
 * extends IShowDialogHandler, so the service can show dialogs through whichever handler it is
 * given.
 */
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Services.ApplicationLauncher
{
    public interface IApplicationLaunchService
    {
        void ShowNavigatingDialog(IShowDialogHandler dialogHandler);
        void LoginAsPublicUser(IPublicUserLoginHandler loginHandler);
        void NavigateToProject(ILaunchNavigateToProjectHandler handler);
        void NavigateToBorehole(ILaunchNavigateToBoreholeHandler handler);
    }
}
