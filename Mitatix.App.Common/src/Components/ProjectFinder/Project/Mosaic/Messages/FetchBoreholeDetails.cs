/*
 * Loads everything the mosaic view needs for one borehole and reports progress through dispatched
 * messages. Execute first checks the stored borehole and project state, then starts seven requests
 * in parallel: boxes, image products, reports, annotation groups, mineral legends, colour ranges
 * and pixel size. Each helper dispatches its own result messages and hands back either an
 * exception or null. Execute waits for all seven, dispatches one overall failure or success
 * message, then runs the done callback. The pixel size reaches the success message through a field
 * that only FetchPixelSize writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using IXTADOR.Shared.Services.MetaData;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    public class FetchBoreholeDetails :  AsyncAction<AppState>
    {
        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly IBoxReadModel _boxReadModel;
        private readonly IBoreholeProductReadModel _boreholeProductReadModel;
        private readonly IImageProductHierarchyReadModel _imageProductReadModel;
        private readonly IMineralLegendReadModel _mineralLegendReadModel;
        private readonly IColourRangeReadModel _colourRangeReadModel;
        private readonly ISegmentReadModel _segmentReadModel;
        private readonly IBoxMetaDataReadModel _metaDataReadModel;
        private readonly IBoreholeMetadataService _boreholeMetadataService;
        /// <summary>
        /// Written by the colour range and mineral legend helpers as their results arrive, then
        /// passed on in their success messages.
        /// </summary>
        private Cachable<IEnumerable<ColourRange>> _colourRanges;
        private List<MineralLegend> _mineralLegends;
        /// <summary>
        /// FetchPixelSize writes this and Execute reads it only after Task.WhenAll completes, so
        /// the success message gets the final value. It is null if the service returned null.
        /// </summary>
        private double? _pixelSize;
        /// <summary>
        /// Invoked once, at the end of Execute, after the overall result is dispatched. It may be
        /// null, which is why the call is null-conditional.
        /// </summary>
        private Action _doneCallback;

        public const string Type = "FetchBoreholeDetails";
        public FetchBoreholeDetails(string projectId
                                  , string boreholeId
                                  , IBoxReadModel boxReadModel
                                  , IBoreholeProductReadModel boreholeProductReadModel
                                  , IImageProductHierarchyReadModel imageProductReadModel
                                  , IMineralLegendReadModel mineralLegendReadModel
                                  , IColourRangeReadModel colourRangeReadModel
                                  , ISegmentReadModel segmentReadModel
                                  , IBoxMetaDataReadModel metaDataReadModel
                                  , IBoreholeMetadataService boreholeMetadataService
                                  , Action done) : base(Type)
        {
            _doneCallback = done;
            _projectId = projectId;
            _boreholeId = boreholeId;
            _boxReadModel = boxReadModel;
            _boreholeProductReadModel = boreholeProductReadModel;
            _imageProductReadModel = imageProductReadModel;
            _mineralLegendReadModel = mineralLegendReadModel;
            _colourRangeReadModel = colourRangeReadModel;
            _segmentReadModel = segmentReadModel;
            _metaDataReadModel = metaDataReadModel;
            _boreholeMetadataService = boreholeMetadataService;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // The borehole is looked up by id alone. The project id used to read project state
            // comes from this lookup (Item1), not from the _projectId field.
            var boreholeKeyValuePair = AppStateSelectors.GetProjectIdAndBoreholeState(getState(), _boreholeId);

            // If any piece of state is missing, the action ends silently: no Started, Failed or
            // Success message is dispatched and the done callback is not invoked.
            if (boreholeKeyValuePair == null)
                return;
            
            var projectState = AppStateSelectors.GetProject(getState(), boreholeKeyValuePair.Item1);
            if (projectState == null)
                return;

            var boreholeState = boreholeKeyValuePair.Item2;
            if (boreholeState == null)
                return;
            // If the borehole is already marked as fetching, the whole action is skipped, so
            // overlapping requests for it do not start a second round of service calls.
            if (boreholeState.IsFetching)
                return;
            
            // Dispatched before any request starts. The boxes and image product helpers then
            // dispatch their own Started messages as well.
            dispatch(new FetchBoreholeDetailsStarted(_boreholeId));

            var boxTask = FetchBoxes(dispatch, boreholeState);
            // Passes the modified date of the image products already in state, or null when none
            // are stored.
            var imageTask = FetchImageProducts(dispatch, boreholeState.ImageProducts?.ModifiedDate);
            var reportTask =
                FetchBoreholeReportsAction.FetchReports(dispatch, _boreholeId, _boreholeProductReadModel);
            var fetchAnnotationGroupsForBoreholeAction =
                new FetchAnnotationGroupsForBoreholeAction(projectState._id, _boreholeId);
            var annotationGroupTask = fetchAnnotationGroupsForBoreholeAction.ExecuteAndReturn(dispatch, getState,
                cancellationToken);
            var mineralLegendTask = FetchMineralLegends(dispatch);
            var colourRangesTask = FetchColorRanges(dispatch, boreholeState.ColourRangeData.VersionedModifiedDate);
            var pixelSizeTask = FetchPixelSize(projectState, _boreholeId);
            // Every task but the pixel size returns its exception instead of throwing, so WhenAll
            // faults only when the pixel size request throws. The result array holds one entry per
            // task, and null means that task succeeded.
            var exceptions = await Task.WhenAll(boxTask
                                              , imageTask
                                              , reportTask
                                              , annotationGroupTask
                                              , mineralLegendTask
                                              , colourRangesTask
                                              , pixelSizeTask);

            // Only the first non-null exception, in task order, is reported. For example, if both
            // boxes and colour ranges fail, FetchBoreholeDetailsFailed carries the boxes exception
            // and the colour range exception is dropped.
            var exceptionEncountered = exceptions.FirstOrDefault(x => x != null);
            if (exceptionEncountered != null)
            {
                dispatch(new FetchBoreholeDetailsFailed(_boreholeId, exceptionEncountered));
            }
            else
            {
                // Uses the _projectId given to the constructor together with the pixel size that
                // FetchPixelSize stored.
                dispatch(new FetchBoreholeDetailsSuccess(_projectId, _boreholeId, _pixelSize, DateTime.Now));
            }

            _doneCallback?.Invoke();
        }

        /// <summary>
        /// The service result goes into _pixelSize rather than being returned, because this task's
        /// result slot is used to report an exception.
        /// </summary>
        private async Task<Exception> FetchPixelSize(ProjectState projectState, string boreholeId)
        {
            _pixelSize = await _boreholeMetadataService.GetBoreholePixelSize(projectState._id, boreholeId);
            return null;
        }

        /// <summary>
        /// Wraps the image product request in its own Started message and its own Success or Failed
        /// message. It also returns any exception so Execute can report the overall failure.
        /// </summary>
        private async Task<Exception> FetchImageProducts(Action<Message> dispatch, DateTime? modifiedDate)
        {
            dispatch(new FetchImageProductsStarted(_boreholeId));
            try
            {
                var imageProduct = await _imageProductReadModel.GetProductHierarchyForBorehole(_boreholeId, modifiedDate);
                dispatch(new FetchImageProductsSuccess(_boreholeId, imageProduct, DateTime.Now));
                return null;
            }
            catch (Exception e)
            {
                dispatch(new FetchImageProductsFailed(_boreholeId, e));
                return e;
            }
        }

        private async Task<Exception> FetchBoxes(Action<Message> dispatch, BoreholeState boreholeState)
        {
            dispatch(new FetchBoxesStarted(_projectId, _boreholeId));
            try
            {
                // ToList enumerates the service result once, so the success message carries a
                // materialized list.
                var boxes = (await _boxReadModel.BoxesForBorehole(_boreholeId)).ToList();
                dispatch(new FetchBoxesSuccess(_projectId, _boreholeId, boxes, DateTime.Now));
                // Depth info and metadata are requested only after the boxes load successfully. If
                // loading the boxes fails, both requests are skipped.
                dispatch(new FetchBoreholeDepthInfo(_projectId, _boreholeId, _segmentReadModel));
                // The stored metadata modified date is passed only when HeightRatio is positive.
                // With a HeightRatio of 0 or less, the metadata request gets null.
                dispatch(new FetchBoreholeMetadata(_boreholeId, _metaDataReadModel, boreholeState.HeightRatio > 0 ? boreholeState.MetaData.ModifiedDate : null));
                return null;
            }
            catch (Exception e)
            {
                dispatch(new FetchBoxesFailed(_projectId, _boreholeId, e));
                return e;
            }
        }

        /// <summary>
        /// Unlike the boxes and image product helpers, this one dispatches no Started or Failed
        /// message. A failure shows up only through the exception returned to Execute, and so only
        /// in FetchBoreholeDetailsFailed.
        /// </summary>
        private async Task<Exception> FetchMineralLegends(Action<Message> dispatch)
        {
            try
            {
                _mineralLegends = await _mineralLegendReadModel.GetMineralLegendForBorehole(_boreholeId);
                dispatch(new FetchBoreholeMineralLegendsSucceeded(_projectId, _boreholeId, _mineralLegends, DateTime.Now));
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Follows the same pattern as FetchMineralLegends: success dispatches
        /// FetchBoreholeColourRangesSucceeded, and a failure is only returned to Execute.
        /// </summary>
        private async Task<Exception> FetchColorRanges(Action<Message> dispatch, DateTime? modifiedDate)
        {
            try
            {
                _colourRanges = await _colourRangeReadModel.GetRanges(_boreholeId, modifiedDate);
                dispatch(new FetchBoreholeColourRangesSucceeded(_projectId, _boreholeId, _colourRanges, DateTime.Now));
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
