/*
 * Box filter offered during core mask editing to users with QAQC rights. It keeps boxes whose core
 * mask is completed but has not yet passed QAQC. Init stores the project and borehole ids used to
 * find each box's metadata, so it must run before filtering.
 */
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json.Linq;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters
{
    public class ReadyToQaqcCoreDisplayFilter : BoxDisplayFilter
    {
        private string _projectId;
        private string _boreholeId;

        public const string Type = "Ready for QAQC";
        public override string Name { get; } = Type;

        public ReadyToQaqcCoreDisplayFilter()
        {
        }

        private bool FilterFunc(AppState appState, IAuthenticationContext authenticationContext, string boxId)
        {
            var maskingState = appState.MaskingState;
            var currentlyEditing = appState.NavigationState.CurrentlyEditing;

            var metaData = Selectors.GetSensorQAQCMetaDataForBox(maskingState, _projectId, _boreholeId, boxId);

            //haven't loaded the data yet, default to true
            if (metaData == null)
            {
                // Unlike the edit filter, this filter keeps a box visible when its metadata is
                // missing.
                return true;
            }

            // Completion must be explicitly true, while a null coreMaskQAQC counts as not yet
            // passed. For example, completed true with QAQC null keeps the box, and completed null
            // hides it.
            var originalMaskQaq = metaData.coreMaskCompleted.HasValue && metaData.coreMaskCompleted.Value;
            var notQaqced = metaData.coreMaskQAQC.HasValue ? metaData.coreMaskQAQC.Value == false : true;

            return originalMaskQaq && notQaqced;
        }

        private async Task InitFunc(AppState appState, string boreholeId, CancellationToken cancelationToken)
        {
            _projectId = appState.NavigationState.ProjectId;
            _boreholeId = boreholeId;

            await Task.FromResult(this);
        }

        public override FilterFunction Filter => FilterFunc;
        public override FilterInitializeFunction Init => InitFunc;
        /// <summary>
        /// SelectionPriority is never assigned, so it stays 0 and sorts ahead of the edit filter's
        /// 1 when both are available.
        /// </summary>
        public override int SelectionPriority { get; }

        public override bool IsAvailable(NavigationState.EditingState editingState, ProjectPermissionSet permissionSet)
        {
            return editingState.Equals(NavigationState.EditingState.CoreMaskEditing) && permissionSet.CanEditQAQCCoreMask;
        }
    }
}
