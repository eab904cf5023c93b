/*
 * A newer-dependency notifier that also supplies warning text.
 */
namespace Mitatix.App.Common.UserControls.Interfaces.Dependencies
{
    public interface INewerDependencyWarning : INewerDependencyNotifier
    {
        string NewerDependencyWarning { get; }
    }
}
