/*
 * Receives panel requests: toggle a panel's visibility, show one panel full screen, or restore the
 * normal view.
 */
using Mitatix.App.Common.ViewModels.Actions;

namespace Mitatix.App.Common.ViewModels
{
    public interface IPanelDelegate
    {
        void ToggleVisibility(PanelDisplayModel panelDisplayModel);
        void ShowFullScreen(PanelDisplayModel panelDisplayModel);
        void RestoreView();
    }
}
