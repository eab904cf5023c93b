/*
 * Dialog handler with a write-only SelectedPublicProject: callers set a PublicUser but cannot read
 * it back.
 */
using IXTADOR.Shared.Services.PublicAccess;

namespace Mitatix.App.Common.Services.ApplicationLauncher
{
    public interface IPublicUserLoginHandler : IShowDialogHandler
    {
        PublicUser SelectedPublicProject { set; }
    }
}
