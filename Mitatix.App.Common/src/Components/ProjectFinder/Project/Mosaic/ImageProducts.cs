/*
 * Keeps the mosaic view's catalogue of image products and the download status of each product
 * image, updated by a reducer that handles one message at a time. Reduce changes the passed state
 * and returns that same instance. A successful product fetch merges the incoming sensor, section
 * and subsection tree into the existing objects, then rebuilds MosaicImages so it holds one entry
 * per subsection UniqueId. Download, update and delete messages then change single MosaicImages
 * entries looked up by id, and HasMosaicImageFor and MosaicImageFor read them back.
 */
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic
{
    /// <summary>
    /// Sensors and MosaicImages start empty rather than null, so the SelectMany walks in Reduce
    /// work before any fetch has arrived.
    /// </summary>
    public class ImageProducts : DataState
    {
        /// <summary>
        /// Dispatches on the message type name; any unknown type falls through to default and
        /// returns the state untouched.
        /// </summary>
        public static ImageProducts Reduce(ImageProducts state, Message message)
        {
            switch (message.MessageType)
            {
                
                case nameof(FetchImageProductsStarted):
                    // Clearing the error here hides the previous failure as soon as a retry
                    // starts.
                    state.IsFetching = true;
                    state.ErrorMessage = null;
                    return state;

                    
                case nameof(FetchImageProductsSuccess):
                {
                    var msg = message.To<FetchImageProductsSuccess>();
                    state.IsFetching = false;
                    state.ErrorMessage = null;

                    state.LastUpdated = msg.AtTime;
                    // When DidChange is false the tree is left as it is, but MosaicImages and
                    // ModifiedDate below are still refreshed.
                    if (msg.Products.DidChange)
                    {
                        // A null Data with DidChange set leaves this list empty, so all sensors
                        // are dropped.
                        var sensorList = new List<ImageProductSensor>();
                        if (msg.Products.Data != null)
                        {
                            foreach (var sensor in msg.Products.Data.Sensors)
                            {
                                // Existing objects are matched by Name for sensors and sections
                                // and by UniqueId for subsections. A match is updated and reused,
                                // an unmatched new item is added as received, and old items absent
                                // from the new data are dropped. Example: old section S holds
                                // subsections 1 and 2 and the new data holds 2 and 3; the result
                                // holds the old object for 2 with refreshed fields, the received
                                // object for 3, and nothing for 1.
                                var oldSensor = state.Sensors.FirstOrDefault(x=> x.Name == sensor.Name);
                                if (oldSensor != null)
                                {
                                    var sectionList = new List<ImageProductSection>();
                                    foreach (var section in sensor.Sections)
                                    {
                                        var oldSection = oldSensor.Sections.FirstOrDefault(x => x.Name == section.Name);
                                        if (oldSection != null)
                                        {
                                            var subSectionList = new List<ImageProductSubSection>();
                                            foreach (var subSection in section.SubSections)
                                            {
                                                var oldSubsection = oldSection.SubSections.FirstOrDefault(x => x.UniqueId == subSection.UniqueId);
                                                if (oldSubsection != null)
                                                {
                                                    // Every field except UniqueId is copied, so the key
                                                    // used for matching and for MosaicImages stays
                                                    // fixed.
                                                    oldSubsection.AliasName = subSection.AliasName;
                                                    oldSubsection.CanBeExported = subSection.CanBeExported;
                                                    oldSubsection.AdvancedUser = subSection.AdvancedUser;
                                                    oldSubsection.Description = subSection.Description;
                                                    oldSubsection.DisplayOrder = subSection.DisplayOrder;
                                                    oldSubsection.HdProductId = subSection.HdProductId;
                                                    oldSubsection.InfoUrl = subSection.InfoUrl;
                                                    oldSubsection.IsBackground = subSection.IsBackground;
                                                    oldSubsection.Name = subSection.Name;
                                                    oldSubsection.ProductId = subSection.ProductId;
                                                    oldSubsection.SectionName = subSection.SectionName;
                                                    oldSubsection.Sensor = subSection.Sensor;
                                                    oldSubsection.SensorName = subSection.SensorName;
                                                    oldSubsection.Type = subSection.Type;

                                                    subSectionList.Add(oldSubsection);
                                                }
                                                else
                                                {
                                                    subSectionList.Add(subSection);
                                                }
                                            }

                                            // The list is built anew in the order of the new data,
                                            // so ordering follows the fetch rather than the old
                                            // state.
                                            oldSection.SubSections = subSectionList;
                                            sectionList.Add(oldSection);
                                        }
                                        else 
                                        {
                                            sectionList.Add(section);
                                        }
                                    }
                                    
                                    oldSensor.Sections = sectionList;
                                    sensorList.Add(oldSensor);
                                }
                                else
                                {
                                    sensorList.Add(sensor);
                                }
                            }
                        }

                        state.Sensors = sensorList.ToArray();
                    }

                    // Rebuilt on each success. An entry keeps its MosaicImage object when its
                    // UniqueId survives, an unseen id gets a fresh one, and an id no longer in the
                    // tree is dropped. In the example above, 2 keeps its entry, 3 gets a new one
                    // and 1 disappears. Repeated UniqueIds collapse into one entry because the
                    // indexer overwrites rather than throws.
                    var newMosaicImages = new Dictionary<string, MosaicImage>();
                    foreach(var subSection in state.Sensors.SelectMany(x=> x.Sections).SelectMany(x => x.SubSections))
                    {
                        if(state.MosaicImages.ContainsKey(subSection.UniqueId))
                        {
                            newMosaicImages[subSection.UniqueId] = state.MosaicImages[subSection.UniqueId];
                        }
                        else
                        {
                            newMosaicImages[subSection.UniqueId] = new MosaicImage();
                        }
                    }

                    state.MosaicImages = newMosaicImages;

                    state.ModifiedDate = msg.Products.ModifiedDate;

                    return state;
                }

                case nameof(FetchImageProductsFailed):
                {
                    var msg = message.To<FetchImageProductsFailed>();
                    state.IsFetching = false;
                    // IsFetching is cleared so the fetch can be started again; Sensors and
                    // MosaicImages are left as they were.
                    state.ErrorMessage = msg.Exception.NiceMessage();
                    return state;
                }

                case nameof(DownloadMosaicImageStarted):
                {
                    var msg = message.To<DownloadMosaicImageStarted>();
                    // ProductId is used as the MosaicImages key, which holds subsection UniqueIds.
                    // An id with no entry is ignored, yet LastUpdated still changes.
                    var uniqueId = msg.ProductId;
                    MosaicImage subSection = null;
                    if (state.MosaicImages.TryGetValue(uniqueId, out subSection))
                    {
                        subSection.IsFetching = true;
                        subSection.ErrorMessage = null;
                    }

                    state.LastUpdated = DateTime.Now;
                    return state;
                }

                case nameof(DownloadMosaicImageFailed):
                {
                    var msg = message.To<DownloadMosaicImageFailed>();
                    var uniqueId = msg.ProductId;
                    MosaicImage mosaicImage = null;
                    // An entry removed by a delete message is not recreated here, so the failure
                    // is dropped.
                    if (state.MosaicImages.TryGetValue(uniqueId, out mosaicImage))
                    {
                        mosaicImage.IsFetching = false;
                        mosaicImage.ErrorMessage = msg.Exception.NiceMessage();
                    }

                    state.LastUpdated = DateTime.Now;
                    return state;
                }

                case nameof(DownloadMosaicImageSucceeded):
                {
                    var msg = message.To<DownloadMosaicImageSucceeded>();
                    var uniqueId = msg.ProductId;
                    MosaicImage mosaicImage = null;
                    // Both timestamps come from the message, and the state's LastUpdated follows
                    // the same UpdateDate instead of the local clock.
                    if (state.MosaicImages.TryGetValue(uniqueId, out mosaicImage))
                    {
                        mosaicImage.IsFetching = false;
                        mosaicImage.ErrorMessage = null;
                        mosaicImage.LastUpdated = msg.UpdateDate;
                        mosaicImage.ModifiedDate = msg.ModifiedDate;
                    }

                    state.LastUpdated = msg.UpdateDate;
                    return state;
                }

                case nameof(MosaicImageUpdatedMessage):
                {
                    var msg = message.To<MosaicImageUpdatedMessage>();
                    MosaicImage mosaicImage = null;
                    // Same effect as a successful download, but keyed by UniqueId and carrying its
                    // own times.
                    if(state.MosaicImages.TryGetValue(msg.UniqueId, out mosaicImage))
                    {
                        mosaicImage.IsFetching = false;
                        mosaicImage.ErrorMessage = null;
                        mosaicImage.LastUpdated = msg.UpdatedTime;
                        mosaicImage.ModifiedDate = msg.DateModified;
                    }
                    
                    state.LastUpdated = msg.UpdatedTime;
                    return state;
                }

                case nameof(MosaicImageDeletedMessage):
                {
                    var msg = message.To<MosaicImageDeletedMessage>();

                    // After removal, HasMosaicImageFor returns false and download messages for
                    // this id are ignored until the next successful fetch rebuilds the entry.
                    if(state.MosaicImages.ContainsKey(msg.UniqueId))
                        state.MosaicImages.Remove(msg.UniqueId);

                    state.LastUpdated = DateTime.Now;
                    return state;
                }

                case nameof(Project.Messages.SelectBoreholeMessage):
                {
                    // Seeds one empty MosaicImage per subsection only when the dictionary is
                    // empty; a dictionary that already holds entries, even a partial one, is kept
                    // unchanged.
                    if(state.MosaicImages.Count == 0)
                    {
                        var newMosaicImages = new Dictionary<string, MosaicImage>();
                        foreach(var subSection in state.Sensors.SelectMany(x=> x.Sections).SelectMany(x => x.SubSections))
                        {
                            newMosaicImages[subSection.UniqueId] = new MosaicImage();
                        }

                        state.MosaicImages = newMosaicImages;
                    }

                    return state;
                }

                default:
                    return state;
            }
        }

        public ImageProductSensor[] Sensors { get; set; } = new ImageProductSensor[] {};

        public Dictionary<string, MosaicImage> MosaicImages { get; set; } = new Dictionary<string, MosaicImage>();

        /// <summary>
        /// False both when no entry exists for the id and when the entry reports it is not
        /// downloaded.
        /// </summary>
        public bool HasMosaicImageFor(string productId)
        {
            var result = MosaicImageFor(productId);
            if (result == null)
                return false;
            return result.Downloaded();
        }

        public MosaicImage MosaicImageFor(string productId)
        {
            MosaicImage result;
            // TryGetValue leaves result null on a miss, while a null productId throws
            // ArgumentNullException from the dictionary.
            MosaicImages.TryGetValue(productId, out result);
            return result;
        }
    }

    /// <summary>
    /// Adds nothing of its own; its fields come from DataState, such as the IsFetching,
    /// ErrorMessage and date fields the reducer sets.
    /// </summary>
    public class MosaicImage : DataState
    {
    }
}
