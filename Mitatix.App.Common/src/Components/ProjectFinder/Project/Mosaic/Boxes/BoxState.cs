/*
 * Holds the client-side state of one box in a mosaic and updates it Redux-style: static Reduce
 * methods take the current state and a Message, switch on the message type name, and return the
 * updated state. BoxState.Reduce drops messages that carry a different box id, then routes
 * depth-point messages to DepthPointsState.Reduce, class-group messages to
 * MultiSomClassGroupState.Reduce, and image-product messages to the ReduceBoxProducts overloads.
 * Segment results recompute the box depth range, and image download jobs raise and lower a counter
 * that drives IsLoading. Most branches stamp ChangedDate. BoxState is changed in place and
 * returned; the nested structs are changed as copies and must be stored back by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using Mitatix.App.Common.Components.Masking.BoxRotation.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Jobs;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes
{
    /// <summary>
    /// Mutable, network-backed state for a single box. Reduce writes into the instance it is given,
    /// so callers share that instance rather than receiving a new one.
    /// </summary>
    public class BoxState : INetworkState
    {
        /// <summary>
        /// Wraps the segment list so a fetch or save result can be applied through Success.
        /// SegmentsState reads the current list back out of this wrapper.
        /// </summary>
        public UpdateObject<List<SegmentState>> SegmentsStateObject { get; } = new UpdateObject<List<SegmentState>>(new List<SegmentState>());
        /// <summary>
        /// Product entries keyed by their UniqueId. The ReduceBoxProducts overloads replace the
        /// whole map instead of editing the map they were handed.
        /// </summary>
        public IReadOnlyDictionary<string, BoxProduct> BoxProducts { get; private set; } = new Dictionary<string, BoxProduct>();
        /// <summary>
        /// Class groups keyed by UniqueId. Reduce builds a new dictionary and assigns it here
        /// rather than editing this one in place.
        /// </summary>
        public Dictionary<string, MultiSomClassGroupState> ClassGroups { get; private set; } = new Dictionary<string, MultiSomClassGroupState>();

        public string _id { get; set; }
        public string BoreholeId { get; set; }
        public string ProjectId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Set together with BoxStart, and only when a segment result is non-empty. Both stay null
        /// until then.
        /// </summary>
        public double? BoxEnd { get; set; }
        public double? BoxStart { get; set; }
        [JsonIgnore] public List<SegmentState> SegmentsState => SegmentsStateObject.Object;
        public DepthPointsState DepthPoints { get; set; }
        public string XmlNote { get; set; }
        public ImageDimensions Dimensions { get; set; }
        public double PercentageDown { get; set; }
        public double PercentageHeight { get; set; }
        public double AspectRatio { get; set; }
        /// <summary>
        /// Properties marked JsonIgnore are session-only bookkeeping and are not serialized with
        /// the box.
        /// </summary>
        [JsonIgnore] public DateTime ChangedDate { get; set; }
        /// <summary>
        /// Raised by BoxDownloadJobQueued and lowered by BoxDownloadJobCompleted, so it counts the
        /// jobs in flight for this box.
        /// </summary>
        [JsonIgnore] public int ActiveImageDownloads { get; set; }
        /// <summary>
        /// True while image jobs are queued or a class-group fetch is running.
        /// </summary>
        [JsonIgnore] public bool IsLoading => ActiveImageDownloads > 0 || IsFetching;
        [JsonIgnore] public string ImageDownloadErrorMessage { get; set; }

        [JsonIgnore] public string DisplayError { get; set; }

        /// <summary>
        /// True once at least one segment is loaded. Segments are the only source for BoxStart and
        /// BoxEnd.
        /// </summary>
        [JsonIgnore]
        public bool DepthDefined => SegmentsState.Count() != 0;
        
        [JsonIgnore] public string ErrorMessage { get; set; }

        /// <summary>
        /// Starting rotation in degrees before metadata or a rotate message sets one.
        /// </summary>
        private int _rotation = -90;

        [JsonIgnore]
        public bool IsFetching { get; set; }
        public DateTime? LastUpdated { get; set; }

        public int Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        /// <summary>
        /// Serialized with the box. Reduce never reads or writes it.
        /// </summary>
        public bool IsTLBR { get; set; }

        /// <summary>
        /// Value-type state for the box's depth points. Its Reduce returns a modified copy, which
        /// BoxState.Reduce stores back into DepthPoints.
        /// </summary>
        public struct DepthPointsState : INetworkState
        {
            /// <summary>
            /// Colour given to a point when an edit is cancelled.
            /// </summary>
            private const int PointR = 173;
            private const int PointG = 255;
            private const int PointB = 47;
            
            /// <summary>
            /// Colour that marks a point as being added or edited. CancelDepthPointSpecification
            /// finds the point being edited by matching R against EditR.
            /// </summary>
            private const int EditR = 200;
            private const int EditG = 200;
            private const int EditB = 255;

            public IEnumerable<DepthPointState> Points { get; set; }
            public string ErrorMessage { get;  set; }
            public bool IsFetching { get; set; }
            public DateTime? LastUpdated { get; set; }

            /// <summary>
            /// Receives only the depth-point message types that BoxState.Reduce forwards. Any other
            /// type returns the state unchanged.
            /// </summary>
            public static DepthPointsState Reduce(DepthPointsState state, Message message)
            {
                switch (message.MessageType)
                {
                    case nameof(AddDepthPointMessage):
                        var addDepthPointMessage = message.To<AddDepthPointMessage>();
                        state.LastUpdated = DateTime.Now;
                        // Points is null in a default-constructed struct, so adding starts from an
                        // empty list in that case.
                        var pointList = (state.Points ?? Enumerable.Empty<DepthPointState>()).ToList();
                        // Adds a placeholder with the fixed id "ADDING" in the edit colour.
                        // SaveDepthPointSuccess and CancelDepthPointSpecification both remove the
                        // placeholder by that id.
                        pointList.Add(new DepthPointState
                        {
                            R = EditR,
                            G = EditG,
                            B = EditB,
                            CanEdit = true,
                            DepthPointId = "ADDING",
                            DepthPointPercX = addDepthPointMessage.PointX,
                            DepthPointPercY = addDepthPointMessage.PointY,
                            Sensors = addDepthPointMessage.Sensors
                        });
                        state.Points = pointList;
                        return state;
                    case nameof(EditDepthPointMessage):
                        var editMessage = message.To<EditDepthPointMessage>();
                        
                        // DepthPointState is a struct, so a miss gives a default value rather than
                        // null. The id comparison below decides whether a real point was found.
                        var point = state.Points.FirstOrDefault(x => x.DepthPointId == editMessage.Id);
                        if (point.DepthPointId == editMessage.Id)
                        {
                            // Because the point is a copy, it is removed, recoloured and added
                            // again. Changing the copy alone would leave the list untouched, and
                            // the edited point ends up last in the list.
                            var pointList2 = state.Points.ToList();
                            pointList2.Remove(point);
                            point.R = EditR;
                            point.G = EditG;
                            point.B = EditB;
                            pointList2.Add(point);
                            state.Points = pointList2;
                            state.LastUpdated = DateTime.Now;
                        }
                        return state;
                    case nameof(FetchBoxDepthPointsSuccess):
                        var fetchDepthPointSuccess = message.To<FetchBoxDepthPointsSuccess>();
                        state.LastUpdated = fetchDepthPointSuccess.AtTime;
                        
                        state.IsFetching = false;

                        // The Select is deferred, so the conversion runs again each time Points is
                        // enumerated, until a later message replaces Points with a list.
                        state.Points = fetchDepthPointSuccess.DepthPoints.Select(ConvertToDepthPointState);
                        
                        return state;
                    case nameof(FetchBoxDepthPointsFailed):
                        var failedMessage = message.To<FetchBoxDepthPointsFailed>();
                        state.IsFetching = false;
                        state.ErrorMessage = failedMessage.Exception.NiceMessage();
                        state.LastUpdated = DateTime.Now;
                        return state;
                    case nameof(FetchBoxDepthPointsStarted):
                        state.ErrorMessage = null;
                        state.IsFetching = true;
                        state.LastUpdated = DateTime.Now;
                        return state;
                    case nameof(SaveDepthPointSuccess):
                        var newPointMessage = message.To<SaveDepthPointSuccess>();
                        // Drops the "ADDING" placeholder and any older copy of the saved point,
                        // then appends the server version. Saving a new point and saving an edited
                        // one both leave exactly one entry for it.
                        var pointListForNew = state.Points.Where(x => x.DepthPointId != newPointMessage.DepthPoint.DepthPointId && x.DepthPointId != "ADDING").ToList();

                        pointListForNew.Add(ConvertToDepthPointState(newPointMessage.DepthPoint));

                        state.Points = pointListForNew;
                        state.LastUpdated = DateTime.Now;
                        return state;
                    case nameof(DeleteDepthPointSuccess):
                        var deletePointMessage = message.To<DeleteDepthPointSuccess>();
                        var pointListForDelete =
                            state.Points.Where(x => x.DepthPointId != deletePointMessage.DepthPointId).ToList();
                        state.Points = pointListForDelete;
                        state.LastUpdated = DateTime.Now;
                        return state;
                    case nameof(CancelDepthPointSpecification):
                        // Cancel removes the placeholder, then resets the first point still in the
                        // edit colour back to PointR, PointG and PointB.
                        var allPoints = state.Points.Where(x => x.DepthPointId != "ADDING").ToList();
                        var currentlyEditingPoint = allPoints.FirstOrDefault(x => x.R == EditR);
                        // A default struct from FirstOrDefault has a null id, which means no point
                        // was in edit mode.
                        if (currentlyEditingPoint.DepthPointId != null)
                        {
                            allPoints.Remove(currentlyEditingPoint);
                            currentlyEditingPoint.R = PointR;
                            currentlyEditingPoint.G = PointG;
                            currentlyEditingPoint.B = PointB;
                            allPoints.Add(currentlyEditingPoint);
                        }
                        state.Points = allPoints;
                        state.LastUpdated = DateTime.Now;
                        return state;
                    default:
                        return state; 
                }
            }
        }

        /// <summary>
        /// Top-level reducer for a box. Message types not listed fall through to default and are
        /// returned unchanged.
        /// </summary>
        public static BoxState Reduce(BoxState state, Message message)
        {
            // Messages that carry a box id are ignored unless the id matches this box. Messages
            // without a box id reach every box, which is why the metadata branch looks up its own
            // entry.
            if (message is IBoxSpecific specific && specific.BoxId != state._id) { return state; }
            
            switch (message.MessageType)
            {
                case nameof(BoxRotatedMessage):
                    var rotatedMessage = message.To<BoxRotatedMessage>();
                    state.Rotation = rotatedMessage.Rotation;
                    state.ChangedDate = DateTime.Now;
                    return state;
                case nameof(FetchBoxDepthInfoSucceeded):
                    var successMessage = message.To<FetchBoxDepthInfoSucceeded>();
                    // Replaces the segment list with the converted segments, then derives the
                    // depth range from it.
                    state.SegmentsStateObject.Success(successMessage.Segments.Select(SegmentState.ConvertToSegmentState)
                        .ToList());
                    
                    if (state.SegmentsState.Count() != 0)
                    {
                        // Takes the smallest and largest of both start and end depths, so segments
                        // listed with start above end still give a correct range. Example:
                        // segments (12,10) and (10,15) give BoxStart 10 and BoxEnd 15. An empty
                        // list leaves the previous range unchanged.
                        state.BoxStart = Math.Min(state.SegmentsState.Min(x => x.StartDepth),
                            state.SegmentsState.Min(x => x.EndDepth));
                        state.BoxEnd = Math.Max(state.SegmentsState.Max(x => x.StartDepth),
                            state.SegmentsState.Max(x => x.EndDepth));
                    }
                    state.ChangedDate = DateTime.Now;
                    return state;
                case nameof(FetchBoxSegmentsSuccess):
                    var boxSegmentsSuccess = message.To<FetchBoxSegmentsSuccess>();
                    
                    // Same handling as FetchBoxDepthInfoSucceeded: the list is replaced and the
                    // range recomputed only if the new list is non-empty.
                    state.SegmentsStateObject.Success(boxSegmentsSuccess.Segments.Select(SegmentState.ConvertToSegmentState)
                        .ToList());
                    
                    if (state.SegmentsState.Count() != 0)
                    {
                        state.BoxStart = Math.Min(state.SegmentsState.Min(x => x.StartDepth),
                            state.SegmentsState.Min(x => x.EndDepth));
                        state.BoxEnd = Math.Max(state.SegmentsState.Max(x => x.StartDepth),
                            state.SegmentsState.Max(x => x.EndDepth));
                    }
                    state.ChangedDate = DateTime.Now;
                    return state;
                case nameof(FetchBoreholeMetadataSucceeded):
                    var fetchMetaDataResult = message.To<FetchBoreholeMetadataSucceeded>();
                    // Borehole metadata covers many boxes, so this box's entry is found by _id. A
                    // miss leaves boxMetaData null.
                    var boxMetaData = fetchMetaDataResult.MetaDatas.FirstOrDefault(x => x._id == state._id);

                    // Rotation is always overwritten, even when no entry matched. XmlNote and
                    // Dimensions keep their old values when the metadata has none.
                    state.Rotation = BoxMetaData.DegreesFromOrientation(boxMetaData?.ImageOrientation);
                    state.XmlNote = boxMetaData?.XmlNote ?? state.XmlNote;
                    state.Dimensions = boxMetaData?.ImageDimensions ?? state.Dimensions;
                    state.ChangedDate = DateTime.Now;
                    return state;
                case nameof(FetchBoxDepthPointsSuccess):
                case nameof(FetchBoxDepthPointsStarted):
                case nameof(DeleteDepthPointSuccess):
                case nameof(FetchBoxDepthPointsFailed):
                case nameof(SaveDepthPointSuccess):
                case nameof(EditDepthPointMessage):
                case nameof(CancelDepthPointSpecification):
                case nameof(AddDepthPointMessage):
                    // DepthPoints is a struct, so the reduced copy must be assigned back here for
                    // the change to be kept.
                    state.DepthPoints = DepthPointsState.Reduce(state.DepthPoints, message);
                    return state;
                case nameof(FetchBoxClassGroupsStarted):
                    state.IsFetching = true;
                    state.ErrorMessage = null;
                    state.ChangedDate = DateTime.Now;
                    return state;
                case nameof(FetchBoxClassGroupsSuccess):
                    var boxClassGroupsSuccess = message.To<FetchBoxClassGroupsSuccess>();
                    state.IsFetching = false;
                    state.ErrorMessage = null;
                    state.LastUpdated = boxClassGroupsSuccess.AtTime;
                    var classGroups = new Dictionary<string, MultiSomClassGroupState>();
                    // Merges the fetched groups with the ones already held, keyed by UniqueId.
                    // Groups missing from the response are dropped.
                    foreach (var group in boxClassGroupsSuccess.ClassGroups)
                    {
                        state.ClassGroups.TryGetValue(group.UniqueId, value: out var existing);
                        // An existing group is kept, with whatever state it has built up, unless
                        // the fetched timestamp is newer. Example: existing Timestamp 5 and
                        // fetched 7 gives a fresh group stamped 7, while fetched 5 keeps the
                        // existing one.
                        if (existing == null || existing.Timestamp < group.Timestamp)
                        {
                            existing = new MultiSomClassGroupState(group.Sensor, group.SomLevel)
                            {
                                Timestamp = group.Timestamp
                            };
                        }

                        // The key comes from the group object that is kept or created, not from
                        // the fetched group's id.
                        classGroups[existing.UniqueId] = existing;
                    }
                    state.ClassGroups = classGroups;
                    state.ChangedDate = DateTime.Now;
                    return state;
                case nameof(FetchBoxClassGroupsFailed):
                    var boxClassGroupsFailed = message.To<FetchBoxClassGroupsFailed>();
                    state.IsFetching = false;
                    state.ErrorMessage = boxClassGroupsFailed.Exception.NiceMessage();
                    state.ChangedDate = DateTime.Now;
                    return state;
                case nameof(ClearSpectralClassificationErrors):
                    // Clears errors on each group in place. No new dictionary is built and
                    // ChangedDate is not stamped.
                    foreach (var groupSet in state.ClassGroups)
                    {
                        groupSet.Value.ClearExceptions();
                    }
                    return state;
                case nameof(BoxDownloadJobCompleted):
                    // Every completed job lowers the counter, whatever its type or outcome.
                    // Product flags are then updated from the job.
                    state.ActiveImageDownloads--;
                    var boxJobComplete = message.To<BoxDownloadJobCompleted>();
                    state.BoxProducts = ReduceBoxProducts(state.BoxProducts, boxJobComplete);
                    // Only spectral-data jobs are passed on to the class groups. Each group
                    // reduces the same message into a new dictionary.
                    if (boxJobComplete.Job is DownloadSpectralDataForClassGroup)
                    {
                        var groups = new Dictionary<string, MultiSomClassGroupState>();
                        foreach (var classGroup in state.ClassGroups)
                        {
                            groups[classGroup.Key] =
                                MultiSomClassGroupState.Reduce(classGroup.Value, message);
                        }

                        state.ClassGroups = groups;
                    } else if (boxJobComplete.Job is DownloadNormalImage && boxJobComplete.Job.Exception != null &&
                               !(boxJobComplete.Job.Exception is NullReferenceException))
                    {
                        // The error is shown only when no product has a normal-image Modified
                        // date, i.e. no normal image was ever obtained for the box. With no
                        // products at all, All returns true and the error is shown.
                        if (state.BoxProducts.Values.All(x => !x.Modified.HasValue))
                        {
                            state.ImageDownloadErrorMessage = boxJobComplete.Job.Exception?.NiceMessage();
                        }
                    }

                    state.ChangedDate = DateTime.Now;
                    return state;
                case nameof(FetchAllBoxLibraryInfoForBoxSuccess):
                case nameof(FetchAllBoxLibraryInfoForBoxStarted):
                case nameof(FetchAllBoxLibraryInfoForBoxFailure):
                    // All three library-info outcomes are handled the same way: every class group
                    // reduces the message, and the results are collected into a new dictionary.
                    var newClassGroups = new Dictionary<string, MultiSomClassGroupState>();
                    foreach (var classGroup in state.ClassGroups)
                    {
                        newClassGroups[classGroup.Key] = MultiSomClassGroupState.Reduce(classGroup.Value, message);
                    }
                    state.ClassGroups = newClassGroups;
                    state.ChangedDate = DateTime.Now;
                    return state;
                case nameof(BoxDownloadJobQueued):
                    state.ActiveImageDownloads++;
                    state.ChangedDate = DateTime.Now;
                    return state;
                case nameof(ImageUpdatedMessage):
                    state.BoxProducts = ReduceBoxProducts(state.BoxProducts, message.To<ImageUpdatedMessage>());
                    state.ChangedDate = DateTime.Now;
                    return state;
                case nameof(ImageDeletedMessage):
                    state.BoxProducts = ReduceBoxProducts(state.BoxProducts, message.To<ImageDeletedMessage>());
                    state.ChangedDate = DateTime.Now;
                    return state;
                case nameof(FetchImageProductsSuccess):
                    // Product flags are set only when the fetch reports a change. Otherwise
                    // ChangedDate is left alone too.
                    if (message.To<FetchImageProductsSuccess>().Products.DidChange)
                    {
                        state.BoxProducts = ReduceBoxProducts(state.BoxProducts, message.To<FetchImageProductsSuccess>());
                        state.ChangedDate = DateTime.Now;
                    }
                    return state;
                case nameof(ForceDownloadBoxProductsMessage):
                    state.BoxProducts = ReduceBoxProducts(state.BoxProducts, message.To<ForceDownloadBoxProductsMessage>());
                    state.ChangedDate = DateTime.Now;
                    return state;
                case nameof(ImageUpdateCheckCompleted):
                    state.BoxProducts = ReduceBoxProducts(state.BoxProducts, message.To<ImageUpdateCheckCompleted>());
                    state.ChangedDate = DateTime.Now;
                    return state;
                case nameof(BoxSegmentsSaveSuccess):
                    var boxSave = message.To<BoxSegmentsSaveSuccess>();
                    
                    state.SegmentsStateObject.Success(boxSave.Segments.Select(SegmentState.ConvertToSegmentState)
                        .ToList());
                    
                    if (state.SegmentsState.Count() != 0)
                    {
                        state.BoxStart = Math.Min(state.SegmentsState.Min(x => x.StartDepth),
                            state.SegmentsState.Min(x => x.EndDepth));
                        state.BoxEnd = Math.Max(state.SegmentsState.Max(x => x.StartDepth),
                            state.SegmentsState.Max(x => x.EndDepth));
                    }
                    state.ChangedDate = DateTime.Now;
                    return state;
                
                default:
                    return state;
            }
        }
        
        /// <summary>
        /// Maps a depth point from the server into the local struct. It is used both for a full
        /// fetch and for a single saved point.
        /// </summary>
        private static DepthPointState ConvertToDepthPointState(BoxDepthPointEditing depthPoint)
        =>
        new DepthPointState
        {
            CanEdit = depthPoint.CanEdit,
            DepthValue = depthPoint.DepthValue,
            DepthPointPercX = depthPoint.DepthPointPercX,
            DepthPointPercY = depthPoint.DepthPointPercY,
            R = depthPoint.R,
            G = depthPoint.G,
            B = depthPoint.B,
            DepthPointId = depthPoint._id,
            Sensors = depthPoint.Sensors
        };

        /// <summary>
        /// Value type stored in DepthPointsState.Points. Any change must be made to a copy and
        /// written back into the list.
        /// </summary>
        public struct DepthPointState : IDepthPoint
        {
            public bool CanEdit { get; set; }
            /// <summary>
            /// The numeric fields are serialized through RoundingJsonConverter with the argument 4.
            /// </summary>
            [JsonConverter(typeof(RoundingJsonConverter), 4)]
            public double DepthValue { get; set; }
            [JsonConverter(typeof(RoundingJsonConverter), 4)]
            public double DepthPointPercX { get; set; }
            [JsonConverter(typeof(RoundingJsonConverter), 4)]
            public double DepthPointPercY { get; set; }
            public int R { get; set; }
            public int G { get; set; }
            public int B { get; set; }
            public string DepthPointId { get; set; }
            public IReadOnlyList<Sensor> Sensors { get; set; }
        }

        /// <summary>
        /// Applies a finished download job to the product map. Only DownloadNormalImage and
        /// DownloadHdImage change an entry; other jobs return the map unchanged.
        /// </summary>
        public static IReadOnlyDictionary<string, BoxProduct> ReduceBoxProducts(IReadOnlyDictionary<string, BoxProduct> state, BoxDownloadJobCompleted message)
        {
            // Works on a mutable dictionary made from the read-only input, which is then returned
            // as the new map.
            var products = state.ToDictionary();

            if (message.Job is DownloadNormalImage normalJob)
            {
                UpdateBoxProduct(products, normalJob.Product, product =>
                {
                    // Once set, Normal stays true; a job with no file path does not clear it.
                    product.Normal = product.Normal || normalJob.FilePath != null;
                    // A null modification date keeps the earlier one instead of erasing it.
                    if (normalJob.DateModified != null)
                    {
                        product.Modified = normalJob.DateModified;
                    }
                    return product;
                });
                return products;
            }
            
            if (message.Job is DownloadHdImage hdJob)
            {
                UpdateBoxProduct(products, hdJob.Product, product =>
                {
                    // The HD id is always taken from the job's product, even when no date is
                    // supplied.
                    product.HdId = hdJob.Product.HdProductId;
                    if (hdJob.DateModified != null)
                    {
                        product.HdModified = hdJob.DateModified;
                    }
                    return product;
                });
                return products;
            }

            return products;
        }
        
        /// <summary>
        /// Records a new modification date for one product, in the HD field for High quality and
        /// the normal field for any other quality. Unknown keys leave the map unchanged.
        /// </summary>
        private static IReadOnlyDictionary<string, BoxProduct> ReduceBoxProducts(IReadOnlyDictionary<string, BoxProduct> state, ImageUpdatedMessage message)
        {
            var products = state.ToDictionary();

            BoxProduct product;
            var key = message.UniqueId;
            if (!products.TryGetValue(key, out product)) return products;
            if (message.Quality == ImageQuality.High)
            {
                product.HdModified = message.DateModified;
            }
            else
            {
                product.Modified = message.DateModified;
            }
            // The entry is written back so the changed value is stored in the map that is
            // returned.
            products[key] = product;


            return products;
        }

        /// <summary>
        /// Forgets one quality of a product: High clears the HD id and date, and any other quality
        /// clears Normal and Modified. Unknown keys leave the map as is.
        /// </summary>
        private static IReadOnlyDictionary<string, BoxProduct> ReduceBoxProducts(IReadOnlyDictionary<string, BoxProduct> state, ImageDeletedMessage message)
        {
            var products = state.ToDictionary();

            BoxProduct product;
            var key = message.UniqueId;
            if (!products.TryGetValue(key, out product)) return products;
            if (message.Quality == ImageQuality.High)
            {
                product.HdModified = null;
                product.HdId = null;
            }
            else
            {
                product.Modified = null;
                product.Normal = false;
            }
            products[key] = product;


            return products;
        }
        
        /// <summary>
        /// Clears the check and force flags for the one quality that finished its update check. The
        /// flags for other qualities are untouched.
        /// </summary>
        private static IReadOnlyDictionary<string, BoxProduct> ReduceBoxProducts(IReadOnlyDictionary<string, BoxProduct> state , ImageUpdateCheckCompleted message)
        {
            var products = state.ToDictionary();

            BoxProduct product;
            var key = message.UniqueId;
            if (!products.TryGetValue(key, out product)) return products;
            if (message.Quality == ImageQuality.Normal)
            {
                product.CheckUpdate = false;
                product.ForceUpdate = false;
            }
            if (message.Quality == ImageQuality.High)
            {
                product.CheckUpdateHD =  false;
                product.ForceUpdateHD = false;
            }
            if (message.Quality == ImageQuality.Thermal)
            {
                product.CheckUpdateT = false;
                product.ForceUpdateT = false;
            }

            // Written back for any quality, even one that matched none of the three branches.
            products[key] = product;

            return products;
        }

        /// <summary>
        /// Marks every existing product for an update check on all three qualities. Products are
        /// not added or removed here.
        /// </summary>
        private static IReadOnlyDictionary<string, BoxProduct> ReduceBoxProducts(IReadOnlyDictionary<string, BoxProduct> state, FetchImageProductsSuccess message)
        {
            // A null map becomes an empty one, so later lookups never see null.
            if (state == null) return new Dictionary<string, BoxProduct>();

            var sensorMap = new Dictionary<string, BoxProduct>();
            foreach (var product in state)
            {
                var item = product.Value;
                {
                    item.CheckUpdate = true;
                    item.CheckUpdateHD = true;
                    item.CheckUpdateT = true;
                }
                sensorMap[product.Key] = item;
            }

            return sensorMap;
        }
        
        /// <summary>
        /// Forces all three qualities of one product to be checked and downloaded again. A null
        /// map, null message, missing product id or unknown key returns the same map instance.
        /// </summary>
        private static IReadOnlyDictionary<string, BoxProduct> ReduceBoxProducts(IReadOnlyDictionary<string, BoxProduct> state, ForceDownloadBoxProductsMessage forceDownloadBoxProductsMessage)
        {
            if (state == null || forceDownloadBoxProductsMessage == null || 
                forceDownloadBoxProductsMessage.ProductToDownload?.UniqueId == null)
            {
                return state;
            }

            if (!state.ContainsKey(forceDownloadBoxProductsMessage.ProductToDownload.UniqueId))
            {
                return state;
            }

            var product = state[forceDownloadBoxProductsMessage.ProductToDownload.UniqueId];

            product.CheckUpdate = true;
            product.CheckUpdateHD = true; 
            product.CheckUpdateT = true;
            product.ForceUpdate = true;
            product.ForceUpdateHD = true;
            product.ForceUpdateT = true;
            // The changed product is put into a new dictionary under its key, so the returned map
            // is not the input instance.
            var products = state.ToDictionary();
            products[forceDownloadBoxProductsMessage.ProductToDownload.UniqueId] = product;

            return products;
        }

        /// <summary>
        /// Finds the entry for a product's UniqueId, or creates a new one, passes it through
        /// modify, and stores the result under the same key.
        /// </summary>
        private static void UpdateBoxProduct(Dictionary<string, BoxProduct> boxProducts, ImageProductSubSection product, Func<BoxProduct, BoxProduct> modify)
        {
            var key = product.UniqueId;
            BoxProduct boxProduct;
            if (boxProducts.ContainsKey(key))
            {
                boxProduct = boxProducts[key];
            }
            else
            {
                // A new entry is always marked for a normal update check. The HD check flag is
                // taken from IsBackground.
                boxProduct = new BoxProduct
                {
                    CheckUpdate = true,
                    CheckUpdateHD = product.IsBackground,
                    Sensor = product.Sensor,
                    ProductId = product.ProductId
                };
            }
            // The value returned by modify is what gets stored, so the modify callbacks must
            // return the product they changed.
            var updated = modify(boxProduct);
            boxProducts[key] = updated;
        }
    }
}
