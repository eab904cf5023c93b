/*
 * Lifecycle hooks for pausing, resuming and closing.
 */
namespace Mitatix.App.Common.ViewModels
{
    public interface IPausable
    {
        void OnClose();
        void OnPause();
        void OnResume();
    }
}
