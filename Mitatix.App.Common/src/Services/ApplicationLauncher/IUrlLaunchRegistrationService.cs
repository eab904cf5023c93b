/*
 * Registers or unregisters URL launching and reports whether it is currently registered.
 */
namespace Mitatix.App.Common.Services.ApplicationLauncher
{
    public interface IUrlLaunchRegistrationService
    {
        bool IsRegistered { get; }
        void Register();
        void Unregister();
    }
}
