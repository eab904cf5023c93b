/*
 * Keeps the client-side state of one borehole and updates it from store messages. Reduce ignores
 * any borehole-specific message addressed to another borehole id, then switches on the message
 * type. Update lifecycles (pixel size, feet flag, metadata, depth info, details, colour ranges,
 * QAQC, spatial groups) set their fetching, error and timestamp fields, while rotation and
 * metadata messages recompute how the boxes stack into one vertical strip. Reduce writes into the
 * state it is given and returns that same object. Messages no case matches go to the box
 * dictionary through ReduceBoxStates and then to the image product, report, report interval and
 * spectral classification reducers, so those child states only ever see unmatched messages.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services;
using System.Linq;
using Mitatix.App.Common.Components.Masking.BoxRotation.Messages;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.SpatialGroups;
using Mitatix.App.Common.Components.ProjectFinder.Helpers;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Actions;
using Mitatix.App.Common.Components.ReportManagement;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic
{
    /// <summary>
    /// Represents the state for a Borehole
    /// </summary>
    public class BoreholeState : INetworkState
    {
        /// <summary>
        /// Gets or sets the reports.
        /// </summary>
        /// <value>The reports.</value>
        public ReportsState Reports { get; set; } = new ReportsState();

        /// <summary>
        /// An optional overriding of the selection of a range of metres.
        /// </summary>
        public BoreholeReportIntervalState ReportIntervalState { get; set; } = new BoreholeReportIntervalState();

        /// <summary>
        /// Not serialised. Reduce only replaces it with the result of
        /// SpectralClassificationState.Reduce in the default branch.
        /// </summary>
        [JsonIgnore]
        public SpectralClassificationState SpectralClassification { get; set; } = new SpectralClassificationState();

        /// <summary>
        /// Gets or sets the state of the qaqc.
        /// </summary>
        /// <value>The state of the qaqc.</value>
        public UpdateObject<BoreholeQAQCState> QaqcState { get; set; } = new UpdateObject<BoreholeQAQCState>();

        /// <summary>
        /// Replaced by ImageProducts.Reduce for every message that none of Reduce's explicit cases
        /// handle.
        /// </summary>
        public ImageProducts ImageProducts { get; set; } = new ImageProducts();

        /// <summary>
        /// The mineral legends
        /// </summary>
        public IEnumerable<MineralLegend> MineralLegends { get; set; } = Enumerable.Empty<MineralLegend>() ;
        /// <summary>
        /// Set to the local time whenever a mineral legends result arrives, whether or not the
        /// legends differ from the previous ones.
        /// </summary>
        public DateTime? MineralLegendsLastUpdated;

        /// <summary>
        /// The colour ranges
        /// </summary>
        public IEnumerable<ColourRange> ColorRanges { get; set; } = Enumerable.Empty<ColourRange>();

        /// <summary>
        /// Gets or sets the segments (depth info).
        /// </summary>
        /// <value>The segments.</value>
        public DataState Segments { get; set; } = new DataState();

        /// <summary>
        /// Gets or sets the metadata.
        /// </summary>
        /// <value>The meta data.</value>
        public DataState MetaData { get; set; } = new DataState();

        /// <summary>
        /// Tracks the fetch status of ColorRanges. A details fetch starting or failing also sets
        /// it, but only the colour range result clears its fetching flag on success.
        /// </summary>
        public VersionedDataState ColourRangeData { get; set; } = new VersionedDataState();

        /// <summary>
        /// Keyed by box id and has no initial value, so it stays null until ReduceBoxStates first
        /// handles a FetchBoxesSuccess. Several cases below check for null before using it.
        /// </summary>
        public Dictionary<string, Boxes.BoxState> Boxes { get; set; }
        
        /// <summary>
        /// Not written by Reduce; it keeps whatever value it was given when the state was built or
        /// deserialised.
        /// </summary>
        public IEnumerable<ProjectImageProductSectionAvailabilityDto> MineralMapAvailability { get; set; } = 
            new List<ProjectImageProductSectionAvailabilityDto>();
        public IEnumerable<ReportAvailabilityModel> ReportAvailability { get; set; } = new List<ReportAvailabilityModel>();

        /// <summary>
        /// Compared with the BoreholeId of every IBoreholeSpecific message, so messages for other
        /// boreholes leave this state untouched.
        /// </summary>
        public string _id { get; set; }
        public string ProjectId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// StartDepth and EndDepth are the smallest BoxStart and largest BoxEnd across the boxes,
        /// recalculated when a box list is fetched.
        /// </summary>
        public double? StartDepth { get; set; }
        public double? EndDepth { get; set; }
        public bool HasProducts { get; set; }
        /// <summary>
        /// True once every box has either a LastUpdated value or an ErrorMessage, meaning each
        /// box's data request has finished one way or the other.
        /// </summary>
        public bool BoxesHasData { get; set; }
        /// <summary>
        /// Stays null until a class groups result arrives, at which point an unset value becomes
        /// false.
        /// </summary>
        public bool? IsTLBR { get; set; }
        public int? BoxCount { get; set; }
        public double? OverallStartDepth { get; set; }
        public double? OverallEndDepth { get; set; }
        public bool? IsInFeet { get; set; }
        public double? OverallDepth { get; set; }
        /// <summary>
        /// Recalculated by CapturedLengthHelpers from the previous value and this state, and only
        /// when boxes exist.
        /// </summary>
        public double? CapturedLength { get; set; }
        /// <summary>
        /// Total stacked height of all boxes divided by the common width they are scaled to. Two
        /// boxes of 1000x250 and 800x200 both get height 250 at width 1000, so the ratio is 500 /
        /// 1000 = 0.5.
        /// </summary>
        public double HeightRatio { get; set; }
        /// <summary>
        /// True when at least one box has no defined depth; false when there are no boxes.
        /// </summary>
        public bool RequiresDepthEditing { get; set; }
        /// <summary>
        /// Set once a details fetch succeeds and never cleared by Reduce.
        /// </summary>
        public bool HasData { get; set; }

        /// <summary>
        /// The pixel size update flags and error below are not serialised, so a reloaded state
        /// shows no update in progress and no error.
        /// </summary>
        [JsonIgnore]
        public bool IsUpdatingPixelSize { get; set; }

        /// <summary>
        /// Written only by Reduce: from a details result, a successful pixel size update, or a
        /// failed update the server answered with not found.
        /// </summary>
        public double? PixelSize { get; internal set; }

        [JsonIgnore]
        public string PixelUpdateError { get; set; }

        [JsonIgnore]
        public bool IsUpdatingIsInFeet { get; set; }

        [JsonIgnore]
        public string IsInFeetUpdateError { get; set; }
        /// <summary>
        /// Covers the borehole details fetch. It is cleared by FetchBoreholeDetailsSuccess or
        /// FetchBoreholeDetailsFailed, not by the colour range result.
        /// </summary>
        public bool IsFetching { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime? LastUpdated { get; set; }
        /// <summary>
        /// Local time of the latest request to refresh the active borehole's reports.
        /// </summary>
        public DateTime? UserReportRefreshRequested { get; internal set; }
        /// <summary>
        /// Moves to Downloading when a download starts and to Downloaded when it completes. It
        /// returns to None on failure or cancellation.
        /// </summary>
        public BoreholeStatus Status { get; set; }
        public BoreholeCaptureDetailDto CaptureDetails { get; set; }
        /// <summary>
        /// Not written by Reduce.
        /// </summary>
        public DateTime LastFetchDate { get; set; }

        /// <summary>
        /// One UpdateObject serves both fetching and saving spatial groups. Start records which of
        /// the two activities is in progress, and either kind of result overwrites the same value.
        /// </summary>
        public UpdateObject<List<SpatialGroupDto>> OverrideSpatialGroups { get; set; } = new UpdateObject<List<SpatialGroupDto>>();

        /// <summary>
        /// Mutates the given state and returns it. Each case handles one message type and breaks,
        /// so only the default branch passes a message on to the boxes and to the child reducers.
        /// </summary>
        public static BoreholeState Reduce(BoreholeState state, Message message)
        {
            // A message without IBoreholeSpecific is not filtered and is applied to every borehole
            // that receives it.
            if (message is IBoreholeSpecific specific && specific.BoreholeId != state._id)
            {
                return state;
            }

            switch (message.MessageType)
            {
                // Some cases match a literal string and others use nameof; either way the text
                // must equal the message's MessageType exactly.
                case "UpdateBoreholePixelSizeStarted":
                    state.IsUpdatingPixelSize = true;
                    state.PixelUpdateError = null;
                    state.LastUpdated = DateTime.Now;
                    break;
                case nameof(UpdateBoreholePixelSizeFailed):
                    var failedMsg = message.To<UpdateBoreholePixelSizeFailed>();
                    state.IsUpdatingPixelSize = false;
                    // When the server answers not found, the requested pixel size is still applied
                    // from the message. The error text then tells the user the value is kept
                    // locally.
                    if (failedMsg.Exception is HttpNotFound)
                    {
                        state.PixelUpdateError =
                            "Saved on your PC. The server does not support this function yet. Press Cancel to close.";
                        state.PixelSize = failedMsg.PixelSize;
                    }
                    else
                    {
                        // For any other failure PixelSize keeps its previous value and only the
                        // readable error is stored.
                        state.PixelUpdateError = failedMsg.Exception.NiceMessage();
                    }

                    state.LastUpdated = DateTime.Now;
                    break;
                case nameof(UpdateBoreholePixelSizeSuccess):
                    var successMsg = message.To<UpdateBoreholePixelSizeSuccess>();
                    state.IsUpdatingPixelSize = false;
                    state.PixelUpdateError = null;
                    state.PixelSize = successMsg.PixelSize;
                    state.LastUpdated = DateTime.Now;
                    break;
                case "UpdateBoreholeIsInFeetStarted":
                    state.IsUpdatingIsInFeet = true;
                    state.IsInFeetUpdateError = null;
                    state.LastUpdated = DateTime.Now;
                    break;
                case nameof(UpdateBoreholeIsInFeetFailed):
                    var isInFeetFailedMsg = message.To<UpdateBoreholeIsInFeetFailed>();
                    state.IsUpdatingIsInFeet = false;
                    state.IsInFeetUpdateError = isInFeetFailedMsg.Exception.NiceMessage();
                    state.LastUpdated = DateTime.Now;
                    break;
                case nameof(UpdateBoreholeIsInFeetSuccess):
                    var isInFeetSuccessMsg = message.To<UpdateBoreholeIsInFeetSuccess>();
                    state.IsUpdatingIsInFeet = false;
                    state.IsInFeetUpdateError = null;
                    state.IsInFeet = isInFeetSuccessMsg.InFeet;
                    state.LastUpdated = DateTime.Now;
                    break;
                case "FetchBoreholeBoxDataStarted":
                    // The box data fetch is tracked on the MetaData slice, so its start clears any
                    // earlier metadata error.
                    state.MetaData.IsFetching = true;
                    state.MetaData.ErrorMessage = null;
                    break;
                case nameof(BoxRotatedMessage):
                {
                    // The rotation is handled only when the boxes exist and the rotated box is one
                    // of them; otherwise the state is returned unchanged.
                    var trueMessage = message.To<BoxRotatedMessage>();
                    if (state.Boxes == null)
                    {
                        return state;
                    }

                    if (!state.Boxes.ContainsKey(trueMessage.BoxId))
                    {
                        return state;
                    }

                    // Every box receives the message, which lets the targeted box's Rotation
                    // change before the layout below is recomputed. BoxState.Reduce's return value
                    // is not used here.
                    foreach (var box in state.Boxes.Values)
                    {
                        BoxState.Reduce(box, message);
                    }


                        // The common width is the largest box extent across the strip: the image
                        // height for boxes rotated by 90 or -90 degrees, and the width otherwise.
                        // Max and Average throw if no box has Dimensions, so at least one box
                        // needs them.
                        var maxBoxPixelHeight = state.Boxes.Values.Where(x => x?.Dimensions != null).Max(x =>
                        {
                            var d = x.Rotation;
                            return d == 90 || d == -90 ? x.Dimensions.Height : x.Dimensions.Width;
                        });
                        // The average of the other extent, which is the displayed height, serves
                        // as a fallback ratio for boxes that have no Dimensions.
                        var averageBoxPixelWidth = state.Boxes.Values.Where(x => x?.Dimensions != null).Average(x =>
                        {
                            var d = x.Rotation;
                            return d == 90 || d == -90 ? x.Dimensions.Width : x.Dimensions.Height;
                        });

                    var totalHeight = 0.0;

                    // For a dimensioned box, AspectRatio is displayed height over displayed width,
                    // with width and height swapped for a quarter turn. Multiplying it by the
                    // common width gives the box's height when all boxes are stretched to that
                    // width.
                    foreach (var box in state.Boxes.Values)
                    {
                            if (box.Dimensions != null)
                            {
                                if (box.Rotation == -90 || box.Rotation == 90)
                                {
                                    box.AspectRatio = (double) box.Dimensions.Width / box.Dimensions.Height;
                                }
                                else
                                {
                                    box.AspectRatio = (double) box.Dimensions.Height / box.Dimensions.Width;
                                }

                                var h = (maxBoxPixelHeight * box.AspectRatio);
                                totalHeight += h;
                            }
                            else
                            {
                                // Boxes without Dimensions get a ratio built from the largest
                                // width and the average height instead of their own size.
                                if (box.Rotation == -90 || box.Rotation == 90)
                                {
                                    box.AspectRatio = averageBoxPixelWidth / maxBoxPixelHeight;
                                }
                                else
                                {
                                    box.AspectRatio = maxBoxPixelHeight / averageBoxPixelWidth;
                                }

                                var h = (maxBoxPixelHeight * box.AspectRatio);
                                totalHeight += h;
                            }
                    }

                    // For example, a total height of 500 over a common width of 1000 gives 0.5.
                    state.HeightRatio = totalHeight / maxBoxPixelHeight;

                    // Recomp percentages
                    var halves = 0.0;
                    // Boxes stack in the order Boxes.Values enumerates. PercentageDown is the sum
                    // of the heights above a box over the total height, and PercentageHeight is
                    // its own share. With heights 250 and 250 the first box gets 0 and 0.5, and
                    // the second gets 0.5 and 0.5.
                    foreach (var box in state.Boxes.Values)
                    {
                        var h = (maxBoxPixelHeight * box.AspectRatio);
                        box.PercentageDown = (halves / totalHeight);
                        box.PercentageHeight = (h / totalHeight);

                        halves += h;
                    }

                    // Stamps the metadata slice with the current time after the layout changes
                    // locally.
                    state.MetaData.LastUpdated = DateTime.Now;
                    break;
                }
                case nameof(FetchBoreholeMetadataSucceeded):
                {
                    var trueMessage = message.To<FetchBoreholeMetadataSucceeded>();
                    state.MetaData.LastUpdated = trueMessage.UpdateDate;

                    // When nothing changed, only the last-checked time moves forward and the fetch
                    // is marked finished. The box layout is not recomputed.
                    state.MetaData.IsFetching = false;
                    state.MetaData.ErrorMessage = null;
                    if (!trueMessage.DidChange)
                    {
                        break;
                    }
                    state.MetaData.ModifiedDate = trueMessage.ModifiedDate;

                    // The common width and fallback height here come from the fetched metadata,
                    // with each orientation converted to degrees, rather than from the boxes'
                    // current Dimensions.
                    var maxBoxPixelHeight = trueMessage.MetaDatas.Where(x => x?.ImageDimensions != null).Max(x =>
                    {
                        var d = BoxMetaData.DegreesFromOrientation(x.ImageOrientation);
                        return d == 90 || d == -90 ? x.ImageDimensions.Height : x.ImageDimensions.Width;
                    });
                    var averageBoxPixelWidth = trueMessage.MetaDatas.Where(x => x?.ImageDimensions != null).Average(x =>
                    {
                        var d = BoxMetaData.DegreesFromOrientation(x.ImageOrientation);
                        return d == 90 || d == -90 ? x.ImageDimensions.Width : x.ImageDimensions.Height;
                    });

                    var totalHeight = 0.0;

                    foreach (var box in state.Boxes.Values)
                    {
                        // Each box takes the metadata message first, so its Dimensions and
                        // Rotation are current before its ratio is worked out from them.
                        BoxState.Reduce(box, message);

                        if (box.Dimensions != null)
                        {
                            // Work out the width/height ratio. We don't need the actual dimensions
                            // we just need to know the ratio to multiply the max(Width) by to get a
                            // normal height where images can be "stretched" to.
                            if (box.Rotation == -90 || box.Rotation == 90)
                            {
                                box.AspectRatio = (double) box.Dimensions.Width / box.Dimensions.Height;
                            }
                            else
                            {
                                box.AspectRatio = (double) box.Dimensions.Height / box.Dimensions.Width;
                            }

                            var height = (maxBoxPixelHeight * box.AspectRatio);
                            totalHeight += height;
                        }
                        else
                        {
                            if (box.Rotation == -90 || box.Rotation == 90)
                            {
                                box.AspectRatio = averageBoxPixelWidth / maxBoxPixelHeight;
                            }
                            else
                            {
                                box.AspectRatio = maxBoxPixelHeight / averageBoxPixelWidth;
                            }

                            var height = (maxBoxPixelHeight * box.AspectRatio);
                            totalHeight += height;
                        }
                    }

                    // Same layout as for a rotation: the total stacked height divided by the
                    // common width.
                    state.HeightRatio = totalHeight / maxBoxPixelHeight;

                    // Recomp percentages
                    var halves = 0.0;
                    foreach (var box in state.Boxes.Values)
                    {
                        var height = (maxBoxPixelHeight * box.AspectRatio);
                        box.PercentageDown = (halves / totalHeight);
                        box.PercentageHeight = (height / totalHeight);

                        halves += height;
                    }
                    break;
                }
                case nameof(FetchBoreholeMetadataFailed):
                    // Only the error and fetching flag change; the previous box layout and
                    // LastUpdated remain.
                    var failedPayload  = message.To<FetchBoreholeMetadataFailed>();
                state.MetaData.ErrorMessage = failedPayload.Exception.NiceMessage();
                state.MetaData.IsFetching = false;
                break;
                case "FetchBoreholeDepthInfoStarted":
                    state.Segments.IsFetching = true;
                    state.Segments.ErrorMessage = null;
                    break;
                case nameof(FetchBoreholeDepthInfoSucceeded):
                    var sucPayload = message.To<FetchBoreholeDepthInfoSucceeded>();
                     // The boxes take the depth info first, and this is worked out from them.
                     // Box depth updates arrive through their own message, handled further down.
                     state.Boxes = ReduceBoxStates(state.Boxes, message);
                     if (state.Boxes != null)
                     {
                         // Skipped while there are no boxes, leaving the previous captured length.
                         state.CapturedLength = CapturedLengthHelpers.UpdateCapturedLength(state.CapturedLength, state);
                     }
                     // True if any box lacks a defined depth; false when Boxes is null.
                     state.RequiresDepthEditing = (state.Boxes?.Values?.Any(x => !x.DepthDefined) ?? false);
                    state.Segments.IsFetching = false;
                    state.Segments.ErrorMessage = null;
                    state.Segments.LastUpdated = DateTime.Now;
                    // ModifiedDate comes from the server message, while LastUpdated is the local
                    // time of receipt.
                    state.Segments.ModifiedDate = sucPayload.ModifiedDate;
                    break;
                case nameof(FetchBoreholeDepthInfoFailed):
                    var payload = message.To<FetchBoreholeDepthInfoFailed>();
                state.Segments.ErrorMessage = payload.Exception.NiceMessage();
                state.Segments.IsFetching = false;
                break;
                // A details fetch marks both the colour range slice and the borehole itself as
                // fetching, and a failure clears both with the same readable error.
                case nameof(FetchBoreholeDetailsStarted):
                    state.ColourRangeData.IsFetching = true;
                    state.ColourRangeData.ErrorMessage = null;
                    state.IsFetching = true;
                    state.ErrorMessage = null;
                    break;
                case nameof(FetchBoreholeDetailsFailed):
                    state.ColourRangeData.IsFetching = false;
                    state.ColourRangeData.ErrorMessage = message.To<FetchBoreholeDetailsFailed>().Exception.NiceMessage();
                    state.IsFetching = false;
                    state.ErrorMessage = message.To<FetchBoreholeDetailsFailed>().Exception.NiceMessage();
                    break;
                case nameof(FetchBoreholeColourRangesSucceeded):
                    var colorRangesPayload = message.To<FetchBoreholeColourRangesSucceeded>();
                    // The colour ranges are replaced only when the server reports a change, and a
                    // null list becomes empty. The fetching flag, error and time are reset either
                    // way.
                    if (colorRangesPayload.ColourRanges.DidChange)
                    {
                        state.ColorRanges = colorRangesPayload.ColourRanges.Data?.ToList() ?? Enumerable.Empty<ColourRange>();
                        state.ColourRangeData.ModifiedDate = colorRangesPayload.ColourRanges.ModifiedDate;
                    }
                    state.ColourRangeData.IsFetching = false;
                    state.ColourRangeData.ErrorMessage = null;
                    state.ColourRangeData.LastUpdated = colorRangesPayload.AtTime;
                    state.ColourRangeData.V = 1;
                    break;
                case nameof(FetchBoreholeMineralLegendsSucceeded):
                    var mineralLegendPayload = message.To<FetchBoreholeMineralLegendsSucceeded>();
                    // A null legend list is stored as an empty sequence.
                    state.MineralLegends = mineralLegendPayload.MineralLegends ?? Enumerable.Empty<MineralLegend>();
                    state.MineralLegendsLastUpdated = DateTime.Now;
                    break;
                case nameof(FetchBoreholeDetailsSuccess):
                    var payload1 = message.To<FetchBoreholeDetailsSuccess>();
                    state.IsFetching = false;
                    state.ErrorMessage = null;
                    state.PixelSize = payload1.PixelSize;
                    state.LastUpdated = payload1.AtTime;
                    state.HasData = true;
                    break;
                case nameof(DownloadBoreholeStarted):
                    state.Status = BoreholeStatus.Downloading;
                    break;
                case nameof(DownloadBoreholeCompleted):
                    state.Status = BoreholeStatus.Downloaded;
                    break;
                case nameof(DownloadBoreholeFailed):
                    state.Status = BoreholeStatus.None;
                    break;
                case nameof(FetchBoreholeBoxDataCompleted):
                    // Every box must have finished, either with data or with an error. An empty
                    // dictionary gives true.
                    state.BoxesHasData = state.Boxes.Values.All(x => x.LastUpdated.HasValue || x.ErrorMessage != null);
                    break;
                case nameof(CancelBoreholeDownloadAction):
                    state.Status = BoreholeStatus.None;
                    break;
                case nameof(FetchBoxDepthInfoSucceeded):
                    // Box depth results update the boxes and then recompute whether any box still
                    // needs its depth edited.
                    state.Boxes = ReduceBoxStates(state.Boxes, message);
                    state.RequiresDepthEditing = (state.Boxes?.Values?.Any(x => !x.DepthDefined) ?? false);
                    break;
                case nameof(FetchBoreholeQaqcStateStarted):
                    // QAQC fetch status, value and error are all kept inside the UpdateObject
                    // through Start, Success and Failure.
                    state.QaqcState.Start(UpdateActivity.Fetch);
                    break;
                case nameof(FetchBoreholeQaqcStateSuccess):
                {
                    var successMessage = message.To<FetchBoreholeQaqcStateSuccess>();
                    state.QaqcState.Success(successMessage.BoreholeQAQCState);
                    break;
                }
                case nameof(ApplyQAQCStateMessage):
                {
                    // Applies a QAQC state from a message as a successful result, without a fetch.
                    var successMessage = message.To<ApplyQAQCStateMessage>();
                    state.QaqcState.Success(successMessage.QaqcState);
                    break;
                }
                case "FetchBoreholeQaqcStateFailed":
                {
                    // The case label is a literal string and the payload is read as
                    // FetchBoreholeQaqcStateFailure.
                    var failureMessage = message.To<FetchBoreholeQaqcStateFailure>();
                    state.QaqcState.Failure(failureMessage.Exception);
                    break;
                }
                case Mosaic.Reports.Messages.RefreshActiveBoreholeReportsMessage.Type:
                    state.UserReportRefreshRequested = DateTime.Now;
                    break;
                case nameof(FetchSpatialGroupsSuccess):
                {
                    var successMessage = message.To<FetchSpatialGroupsSuccess>();
                    state.OverrideSpatialGroups.Success(successMessage.SpatialGroups);
                    break;
                }
                case nameof(FetchSpatialGroupsFailed):
                {
                    var failedMessage  = message.To<FetchSpatialGroupsFailed>();
                    state.OverrideSpatialGroups.Failure(failedMessage.Exception);
                    break;
                }
                case nameof(FetchSpatialGroupsStarted):
                    state.OverrideSpatialGroups.Start(UpdateActivity.Fetch);
                    break;
                case nameof(SaveSpatialGroupsSuccess):
                {
                    var successMessage  = message.To<SaveSpatialGroupsSuccess>();
                    state.OverrideSpatialGroups.Success(successMessage.SpatialGroups);
                    break;
                }
                case nameof(SaveSpatialGroupsFailed):
                {
                    var failedMessage  = message.To<SaveSpatialGroupsFailed>();
                    state.OverrideSpatialGroups.Failure(failedMessage.Exception);
                    break;
                }
                case nameof(SaveSpatialGroupsStarted):
                    state.OverrideSpatialGroups.Start(UpdateActivity.Save);
                    break;
                default:
                {
                    // Unmatched messages go to the boxes first, so the derived borehole fields
                    // below are computed from the updated boxes.
                    state.Boxes = ReduceBoxStates(state.Boxes, message);
                    if (state.Boxes != null)
                    {
                        switch (message.MessageType)
                        {
                            case "FetchBoxClassGroupsSuccess":
                            {
                                // BoxesHasData is recomputed only when the class groups belong to
                                // one of this borehole's boxes. An unset IsTLBR becomes false for
                                // any class groups result.
                                if (message is Boxes.Messages.FetchBoxClassGroupsSuccess box)
                                {
                                    if (state.Boxes.ContainsKey(box.BoxId))
                                    {
                                        state.BoxesHasData = state.Boxes.Values.All(x =>
                                            x.LastUpdated.HasValue || x.ErrorMessage != null);
                                    }

                                    if (!state.IsTLBR.HasValue)
                                    {
                                        state.IsTLBR = false;
                                    }
                                }

                                break;
                            }
                            case nameof(FetchBoxesSuccess):
                            {
                                if (message is FetchBoxesSuccess)
                                {
                                    // The borehole range spans the boxes. Boxes of 10 to 13 and 13
                                    // to 16.5 give a start of 10, an end of 16.5 and an overall
                                    // depth of 6.5.
                                    state.StartDepth = state.Boxes.Values.Min(x => x.BoxStart);
                                    state.EndDepth = state.Boxes.Values.Max(x => x.BoxEnd);
                                    state.OverallDepth = state.EndDepth - state.StartDepth;
                                }

                                break;
                            }
                            case nameof(FetchBoreholeDepthInfoSucceeded):
                                var payload3 = message.To<FetchBoreholeDepthInfoSucceeded>();
                                state.CapturedLength = CapturedLengthHelpers.UpdateCapturedLength(state.CapturedLength, state);
                                break;
                        }
                    }

                    // Child states are replaced by their reducers' results, and each child is
                    // reduced for every unmatched message.
                    state.ImageProducts = ImageProducts.Reduce(state.ImageProducts, message);
                    state.Reports = ReportsState.Reduce(state.Reports, message);
                    state.ReportIntervalState = BoreholeReportIntervalState.Reduce(state.ReportIntervalState, message);
                    state.SpectralClassification = SpectralClassificationState.Reduce(state.SpectralClassification, message);
                    break;
                }
            }

            return state;
        }

        /// <summary>
        /// Returns a new dictionary for a box list result or for any message when boxes exist, and
        /// returns the given dictionary itself when it is null or empty.
        /// </summary>
        public static Dictionary<string, BoxState> ReduceBoxStates(Dictionary<string, BoxState> state, Message message)
        {
            switch (message.MessageType)
            {
                case nameof(FetchBoxesSuccess):
                {
                    // The dictionary is rebuilt from the fetched list, so boxes missing from the
                    // result are dropped. Existing BoxState objects are reused by id, keeping
                    // fields not set here, such as dimensions and rotation. A duplicate id in the
                    // fetched list makes Add throw.
                    var fetchBoxesSuccess = message.To<FetchBoxesSuccess>();
                    var allBoxes = new Dictionary<string, BoxState>();
                    foreach (var fetchedBox in fetchBoxesSuccess.Boxes)
                    {
                        BoxState box;
                        if (state != null && state.ContainsKey(fetchedBox._id))
                        {
                            box = state[fetchedBox._id];
                        }
                        else
                        {
                            box = new BoxState();
                        }

                        // Identity, name and depth range always come from the fetched box,
                        // overwriting any earlier values on a reused BoxState.
                        box._id = fetchedBox._id;
                        box.Name = fetchedBox.CorrectBoxName;
                        box.BoxEnd = fetchedBox.BoxEnd; // Always update these
                        box.BoxStart = fetchedBox.BoxStart; // Always update these
                        box.ProjectId = fetchedBox.ProjectId;
                        box.BoreholeId = fetchedBox.BoreholeId;
                        allBoxes.Add(fetchedBox._id, box);
                    }

                    return allBoxes;
                }
                default:
                {
                    if (state == null || !state.Keys.Any())
                    {
                        return state;
                    }

                    var updatedBoxes = new Dictionary<string, BoxState>();
                    foreach (var keyValuePair in state)
                    {
                        // Each box is reduced with the message and stored under its original key
                        // in the new dictionary.
                        var newState = BoxState.Reduce(keyValuePair.Value, message);
                        updatedBoxes.Add(keyValuePair.Key, newState);
                    }

                    return updatedBoxes;
                }
            }
        }
    }
}
