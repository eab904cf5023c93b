/*
 * Uploads an edited mask file together with its QA/QC metadata, which is sent as custom HTTP
 * headers. After a success status, it overwrites the locally auto-saved original and dispatches a
 * FileUploaded message with the elapsed time. It then releases the box's masking lock when the
 * edit counts as completing, and pushes the new QA/QC flags to the state update service, in that
 * order. A failed response is returned to the caller with none of these side effects.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.ProductOverride;
using IXTADOR.Shared.Services.Quality;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.AutoSave;
using Mitatix.App.Common.Services.MaskProductUploader.Messages;

namespace Mitatix.App.Common.Services.MaskProductUploader
{
    public class ImageMaskProductUploader : IImageMaskProductUploader
    {
        private const string QAQC_EDIT_REASON_HEADER_KEY = "X-QAQC-Edit-Reason";
        private const string PASS_QAQC_STATUS_HEADER_KEY = "X-Pass-QAQC-Status";
        private const string EDIT_DURATION_HEADER_KEY = "X-Edit-Duration";
        private const string COMPLETE_STATUS_HEADER_KEY = "X-Complete-Status";
        private readonly IFileOfferer _fileOfferer;
        private readonly IStore<AppState> _store;
        private readonly IAutoSaveFileSaver _autoSaveFileSaver;
        private readonly ILockRetriever _lockRetriever;
        private readonly IQaqcStateUpdateService _qaqcStateUpdateService;

        public ImageMaskProductUploader(
            IFileOfferer fileOfferer,
            IStore<AppState> store,
            IAutoSaveFileSaver autoSaveFileSaver,
            ILockRetriever lockRetriever,
            IQaqcStateUpdateService qaqcStateUpdateService)
        {
            _fileOfferer = fileOfferer;
            _store = store;
            _autoSaveFileSaver = autoSaveFileSaver;
            _lockRetriever = lockRetriever;
            _qaqcStateUpdateService = qaqcStateUpdateService;
        }

        /// <summary>
        /// Each header is added only when its value is set, and the reason must also be non-empty;
        /// bools and longs go through ToString, so true is sent as "True".
        /// </summary>
        private IDictionary<string, string> GetHeaders(ProductMetaData qaqcStatus)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();

            if (qaqcStatus.complete != null)
                headers.Add(COMPLETE_STATUS_HEADER_KEY, qaqcStatus.complete.Value.ToString());

            if (qaqcStatus.duration != null)
                headers.Add(EDIT_DURATION_HEADER_KEY, qaqcStatus.duration.Value.ToString());

            if (qaqcStatus.qaqcStatus != null)
                headers.Add(PASS_QAQC_STATUS_HEADER_KEY, qaqcStatus.qaqcStatus.Value.ToString());

            if (!string.IsNullOrEmpty(qaqcStatus.reason))
                headers.Add(QAQC_EDIT_REASON_HEADER_KEY, qaqcStatus.reason);

            // Returns null rather than an empty dictionary when no header applies.
            return headers.Count != 0 ? headers : null;
        }

        /// <summary>
        /// A core mask counts as completing when it is marked complete while its QA/QC pass is
        /// still unset or false.
        /// </summary>
        private bool IsCompletingCoreMask(NavigationState navigation, ProductMetaData qaqcStatus)
        {
            return navigation.CurrentlyEditing == NavigationState.EditingState.CoreMaskEditing &&
                   qaqcStatus.complete == true && (qaqcStatus.qaqcStatus == null || qaqcStatus.qaqcStatus == false);
        }

        /// <summary>
        /// A box mask counts as completing once the reason, QA/QC status and duration are all
        /// present; an empty reason still counts, even though GetHeaders does not send it.
        /// </summary>
        private bool IsCompletingBoxMask(NavigationState navigation, ProductMetaData qaqcStatus)
        {
            return navigation.CurrentlyEditing == NavigationState.EditingState.BoxMaskEditing &&
                   (qaqcStatus.reason != null && qaqcStatus.qaqcStatus != null &&
                    qaqcStatus.duration != null);
        }

        private async Task ReleaseLock(ProductMetaData qaqcStatus, CancellationToken cancellationToken)
        {
            NavigationState navigation = _store.State.NavigationState;
            // Outside these two cases, the lock is left held.
            if (IsCompletingCoreMask(navigation, qaqcStatus) || IsCompletingBoxMask(navigation, qaqcStatus))
            {
                var boxLock = await _lockRetriever.GetMaskingLock(qaqcStatus.boxId);
                await boxLock.ReleaseLock(cancellationToken);
            }
        }

        private void UpdateQaqcState(ProductMetaData qaqcStatus)
        {
            OverrideQaqcDataObject qaqcDataObject;
            // Core mask products update both the QA/QC flag and the completion flag; any other
            // product updates only the box mask QA/QC flag.
            if (BoxProductExtensions.IsCoreMask(qaqcStatus.productId))
            {
                qaqcDataObject = new OverrideQaqcDataObject
                {
                    coreMaskQAQC = qaqcStatus.qaqcStatus,
                    coreMaskComplete = qaqcStatus.complete
                };
            }
            else
            {
                qaqcDataObject = new OverrideQaqcDataObject
                {
                    boxMaskQAQC = qaqcStatus.qaqcStatus
                };
            }

            _qaqcStateUpdateService.UpdateQaqcState(qaqcStatus.boxId, qaqcStatus.sensorId, qaqcDataObject);
        }

        public async Task<HttpResponseMessage> SetProduct(string url, 
            IFile product,
            ProductMetaData qaqcStatus,
            CancellationToken cancellationToken)
        {
            // The duration runs from before the upload until the dispatch, so it also covers
            // overwriting the local original.
            var start = DateTime.Now;
            var headers = GetHeaders(qaqcStatus);
            HttpResponseMessage response = await _fileOfferer.SetFile(url, product, headers, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                await _autoSaveFileSaver.OverwriteOriginalFile(product, url);
                _store.Dispatch(new FileUploaded(url, DateTime.Now - start));
                await ReleaseLock(qaqcStatus, cancellationToken);
                UpdateQaqcState(qaqcStatus);
            }

            return response;
        }
    }
}
