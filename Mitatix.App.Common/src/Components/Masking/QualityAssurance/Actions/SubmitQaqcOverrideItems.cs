/*
 * Async action that uploads QA/QC overrides for the pending trays of one borehole that match a
 * single editing state. Execute filters the override values held in state, dispatches Started, and
 * starts one UploadQaqc task per tray. Once every task has finished, it dispatches Success with
 * all the per-tray results. UploadQaqc finds the tray's mask product in the core or box mask
 * hierarchy, takes the product id for the tray's sensor, and calls the override service. It
 * catches its own errors, so one failing tray does not fail the batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.ImageMaskProduct;
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;
using IXTADOR.Shared.Services.ProductOverride;
using Mitatix.App.Common.Components.Masking.QualityAssurance.Dtos;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance.Actions
{
    public class SubmitQaqcOverrideItems : AsyncAction<AppState>
    {
        /// <summary>
        /// The type string differs from the class name, so handlers must match on this value.
        /// </summary>
        public const string Type = "OverrideQualityAssurance";

        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly NavigationState.EditingState _editingState;
        private readonly IProductOverride _qualityStore;
        private readonly IImageMaskProductHierarchyReadModel _imageMaskProductHierarchyReadModel;

        public SubmitQaqcOverrideItems(
            string projectId,
            string boreholeId,
            NavigationState.EditingState editingState,
            IProductOverride qualityStore,
            IImageMaskProductHierarchyReadModel imageMaskProductHierarchyReadModel)
            : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            _editingState = editingState;
            _qualityStore = qualityStore;
            _imageMaskProductHierarchyReadModel = imageMaskProductHierarchyReadModel;
        }

        public override async Task Execute(
            Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            // The Where filter is deferred and runs in the foreach below. If no trays match, the
            // action still dispatches Started, then a Success with no items.
            var toUpload = getState().MaskingState.QualityAssurance.TrayMaskOverride
                .GetOverrideValues(_boreholeId)
                .Where(x => x.EditingState == _editingState);

            dispatch(new SubmitQaqcOverrideItemsStarted(_projectId, _boreholeId, _editingState));

            try
            {
                // Each task starts as soon as UploadQaqc is called, so the trays upload
                // concurrently rather than one after another.
                var uploads = new List<Task<TrayQaqcSubmitResult>>();

                foreach (var tray in toUpload)
                {
                    var task = UploadQaqc(tray, cancellationToken);
                    uploads.Add(task);
                }

                // UploadQaqc turns its own exceptions into results, so Success can be dispatched
                // even when some trays failed, and each result's Exception has to be checked.
                var results = await Task.WhenAll(uploads);

                dispatch(new SubmitQaqcOverrideItemsSuccess(_projectId, _boreholeId, _editingState, results));
            }
            catch (Exception e)
            {
                // Catches errors raised outside UploadQaqc's own try, such as while the filtered
                // trays are being enumerated.
                dispatch(new SubmitQaqcOverrideItemsFailed(_projectId, _boreholeId, _editingState, e));
            }
        }

        private async Task<TrayQaqcSubmitResult> UploadQaqc(
            TrayQaqcIdentifier tray,
            CancellationToken cancellationToken)
        {
            // Declared outside the try, so a failure after the lookup still reports the product id
            // that was found. A null value means the lookup did not get that far.
            int? productId = default;

            try
            {
                // A tray in any other editing state matches neither case and yields a success
                // result with a null ProductId and no override call.
                switch (tray.EditingState)
                {
                    case NavigationState.EditingState.CoreMaskEditing:
                    {
                        var qaqcData = new OverrideQaqcDataObject {coreMaskQAQC = true};

                        var overrideAssociation = await _imageMaskProductHierarchyReadModel
                            .GetCoreMaskProductHierarchy(tray.BoxId);

                        // First throws if no sensor matches the tray's sensor, and that exception
                        // becomes a failed result for this tray only.
                        var coreMask = overrideAssociation.Data.Sensors
                            .First(x => x.Foreground.MetaData.Sensor == tray.Sensor);

                        productId = coreMask.Foreground.MetaData.ProductId;

                        await _qualityStore.OverrideProduct(
                            tray.BoxId,
                            tray.Sensor,
                            productId.Value,
                            qaqcData,
                            cancellationToken);

                        break;
                    }

                    case NavigationState.EditingState.BoxMaskEditing:
                    {
                        // Follows the same flow as the core mask case, but sets boxMaskQAQC and
                        // reads the box mask hierarchy.
                        var qaqcData = new OverrideQaqcDataObject {boxMaskQAQC = true};

                        var overrideAssociation = await _imageMaskProductHierarchyReadModel
                            .GetBoxMaskProductHierarchy(tray.BoxId);
                        var boxMask = overrideAssociation.Data.Sensors
                            .First(x => x.Foreground.MetaData.Sensor == tray.Sensor);

                        productId = boxMask.Foreground.MetaData.ProductId;

                        await _qualityStore.OverrideProduct(
                            tray.BoxId,
                            tray.Sensor,
                            productId.Value,
                            qaqcData,
                            cancellationToken);

                        break;
                    }
                }

                var result = new TrayQaqcSubmitResult(tray, productId);

                return result;
            }
            catch (Exception e)
            {
                var result = new TrayQaqcSubmitResult(tray, productId, e);

                return result;
            }
        }
    }
}
