/*
 * A filter that hides boxes whose QAQC flag for the current editing mode is true, and keeps boxes
 * that have no metadata or no flag. Init must run first, because it records the project and
 * borehole ids that each later Filter call uses to look up the box's QAQC metadata in the masking
 * state.
 */
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using static Mitatix.App.Common.Components.NavigationState;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters
{
    public class NonQAQCBoxDisplayFilter : BoxDisplayFilter
    {
        public const string Type = "Not passed QAQC";
        public override string Name { get; } = Type;
        /// <summary>
        /// Both ids stay null until Init runs, and one instance holds ids for one borehole at a
        /// time.
        /// </summary>
        private string _projectId;
        private string _boreholeId;

        public NonQAQCBoxDisplayFilter()
        {
        }

        private bool FilterFunc(AppState appState, IAuthenticationContext authenticationContext, string boxId)
        {
            var editingState = appState.NavigationState.CurrentlyEditing;

            var qaqcMetaData = Selectors.GetSensorQAQCMetaDataForBox(appState.MaskingState, _projectId, _boreholeId, boxId);

            // A box with no metadata counts as not passed, so it stays visible.
            if (qaqcMetaData == null)
            {
                return true;
            }

            switch (editingState)
            {
                case EditingState.BoxMaskEditing:
                    // Example: a boxMaskQAQC of true returns false and hides the box, while false
                    // or an unset flag keeps it.
                    if (!qaqcMetaData.boxMaskQAQC.HasValue)
                    {
                        return true;
                    }

                    return !qaqcMetaData.boxMaskQAQC.Value;
                case EditingState.CoreMaskEditing:
                    if (!qaqcMetaData.coreMaskQAQC.HasValue)
                    {
                        return true;
                    }

                    return !qaqcMetaData.coreMaskQAQC.Value;
                // Any other editing state filters nothing out.
                default:
                    return true;

            }
        }

        private async Task InitFunc(AppState appState, string boreholeId, CancellationToken cancelationToken)
        {
            _projectId = appState.NavigationState.ProjectId;
            _boreholeId = boreholeId;
        }

        public override bool IsAvailable(EditingState editingState, ProjectPermissionSet permissionSet)
        {

        // Offered only during box mask editing, and only with box mask edit permission.
        return editingState.Equals(EditingState.BoxMaskEditing) && permissionSet.CanEditBoxMask;
        }

        public override FilterFunction Filter => FilterFunc;

        public override FilterInitializeFunction Init => InitFunc;

        public override int SelectionPriority { get; } = 0;
    }
}
