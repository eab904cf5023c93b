/*
 * Box filter offered during core mask editing to users who may edit core masks. It keeps boxes
 * whose core mask is neither completed nor passed by QAQC and whose core mask images are all
 * matched by sensor QAQC entries. Init stores the project and borehole ids that FilterFunc later
 * uses to look up per-box metadata, so Init must run before filtering.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.Quality;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters
{
    public class ReadyToEditCoreDisplayFilter : BoxDisplayFilter
    {
        private string _projectId;
        private string _boreholeId;

        public const string Type = "Ready for Edit";
        public override string Name { get; } = Type;
        public override int SelectionPriority { get; } = 1;

        public ReadyToEditCoreDisplayFilter()
        {
        }

        private bool FilterFunc(AppState appState, IAuthenticationContext authenticationContext, string boxId)
        {
            var metaData = Selectors.GetSensorQAQCMetaDataForBox(appState.MaskingState, _projectId, _boreholeId, boxId);

            //haven't loaded the data yet, default to false
            if (metaData == null)
            {
                return false;
            }

            var boxState = AppStateSelectors.GetBox(appState, boxId);
            var coreMasks = boxState.BoxProducts.Values.Where((x) => x.IsCoreMaskImage());

            // Counts the sensor entries that have a coreMaskQAQC value and match a core mask
            // image's sensor; this count must equal the number of core mask images. For example,
            // two mask images with only one such sensor excludes the box.
            if (metaData.sensor.Where((x) => x.coreMaskQAQC.HasValue && coreMasks.Any((_v) => _v.Sensor == x.sensorId)).Count()
                != coreMasks.Count())
            {
                return false;
            }

            // A missing flag counts as not done: a null coreMaskCompleted or coreMaskQAQC is
            // treated like false.
            var notQaqced = metaData.coreMaskCompleted.HasValue ? metaData.coreMaskCompleted.Value == false : true;
            var notPassed = metaData.coreMaskQAQC.HasValue ? metaData.coreMaskQAQC.Value == false : true;

            var isRejected = metaData.coreMaskRejected.HasValue ? metaData.coreMaskRejected.Value : false;

            // A rejected box is hidden once 48 hours have passed since the rejection date of the
            // first rejected sensor, unless the current user is that sensor's masker. Within those
            // 48 hours it falls through to the final check.
            if (isRejected)
            {
                var rejectedSensorQaqcState = metaData.sensor.FirstOrDefault((x) => x.coreMaskRejected.GetValueOrDefault());

                if (rejectedSensorQaqcState != null && rejectedSensorQaqcState.coreMasker != null)
                {
                    var userIsMasker = (authenticationContext.CurrentUsername == rejectedSensorQaqcState.coreMasker.Username);

                    if ((DateTime.FromFileTimeUtc(rejectedSensorQaqcState.coreMaskRejectedModifiedDate.Value)
                        + TimeSpan.FromHours(48.0)) < DateTime.UtcNow &&
                        !userIsMasker)
                    {
                        return false;
                    }
                }
            }

            return notQaqced && notPassed;
        }

        private async Task InitFunc(AppState appState, string boreholeId, CancellationToken cancelationToken)
        {
            _projectId = appState.NavigationState.ProjectId;
            _boreholeId = boreholeId;
            await Task.FromResult(this);
        }

        public override FilterFunction Filter => FilterFunc;
        public override FilterInitializeFunction Init => InitFunc;

        public override bool IsAvailable(NavigationState.EditingState editingState, ProjectPermissionSet permissionSet)
        {
            return editingState.Equals(NavigationState.EditingState.CoreMaskEditing) && permissionSet.CanEditCoreMask;
        }
    }
}
