/*
 * A filter that keeps every box and needs no setup. It is offered only when the user may edit both
 * the mask and its QAQC state for the current editing mode.
 */
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.Quality;
using static Mitatix.App.Common.Components.NavigationState;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters
{
    public class AllBoxDisplayFilter : BoxDisplayFilter
    {
        public const string Type = "All";

        public override string Name { get; } = "All";

        public override FilterFunction Filter { get; } = (appState, auth, boxId) => true;

        public override FilterInitializeFunction Init => InitFunc;

        /// <summary>
        /// Set to 999, far above the 0 used by NonQAQCBoxDisplayFilter.
        /// </summary>
        public override int SelectionPriority { get; } = 999;

        private async Task InitFunc(AppState appState, string boreholeId, CancellationToken cancelationToken)
        {
            return;
        }

        /// <summary>
        /// Box mask editing needs both box mask permissions, and core mask editing needs both core
        /// mask permissions; any other editing state hides this filter.
        /// </summary>
        public override bool IsAvailable(EditingState editingState, ProjectPermissionSet permissionSet)
        {
            switch (editingState)
            {
                case EditingState.BoxMaskEditing:
                    return permissionSet.CanEditBoxMask && permissionSet.CanEditQAQCBoxMask;
                case EditingState.CoreMaskEditing:
                    return permissionSet.CanEditCoreMask && permissionSet.CanEditQAQCCoreMask;
                default:
                    return false;
            }
        }
    }
}
