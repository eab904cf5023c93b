/*
 * Reducer and state for per-box image download failures. Failures are kept in two maps, one for
 * normal and one for HD images, each going from box id to a map from product UniqueId to
 * FailedDownload. Completed box download jobs add or remove entries, a retry request flags an
 * entry as Retrying, and selecting a borehole empties both maps. Every handled message stamps
 * ModifiedDate with the current time, which LayerDownloadInfoViewModel compares to decide whether
 * to rebuild; unhandled messages leave the state untouched.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers
{
    public class LayerDownloadInfoState
    {
        /// <summary>
        /// Works on the passed instance and returns it. Retry flags and the Clear calls mutate in
        /// place, while job completions swap in freshly copied dictionaries.
        /// </summary>
        public static LayerDownloadInfoState Reduce(LayerDownloadInfoState state, Message message)
        {
            switch (message.MessageType)
            {
                case RetryImageDownloadMessage.Type:
                    var retryDownloadMessage = message.To<RetryImageDownloadMessage>();

                    // Hd selects the HD map; a box or product with no recorded failure is ignored,
                    // though ModifiedDate is still refreshed.
                    var failedDownloads = !retryDownloadMessage.Hd ? state.FailedDownloads : state.HdFailedDownloads;

                    if (failedDownloads.TryGetValue(retryDownloadMessage.BoxId, out Dictionary<string, FailedDownload> boxFailedDownloads)
                        && boxFailedDownloads.TryGetValue(retryDownloadMessage.Product.UniqueId, out FailedDownload failedDownload))
                    {
                        // Set on the existing FailedDownload object rather than a copy, so the
                        // view model reads the new flag through the same map entry and shows that
                        // row as loading.
                        failedDownload.Retrying = true;
                    }

                    state.ModifiedDate = DateTime.Now;
                    break;
                case SelectBoreholeMessage.Type:
                    // Emptied in place rather than replaced, so any holder of the old map
                    // instances sees the clear too.
                    state.FailedDownloads.Clear();
                    state.HdFailedDownloads.Clear();
                    state.ModifiedDate = DateTime.Now;
                    break;
                case BoxDownloadJobCompleted.Type:
                    var downloadJobCompleted = message.To<BoxDownloadJobCompleted>();
                    // Only normal and HD image jobs are tracked; any other job type changes
                    // nothing but ModifiedDate.
                    var downloadJob = downloadJobCompleted.Job as DownloadNormalImage;

                    if (downloadJob != null)
                    {
                        if (downloadJobCompleted.Job.Exception == null)
                        {
                            // A successful job clears its own failure entry. Example: box B1 holds
                            // failures for p1 and p2; success for p1 leaves B1 → {p2}, and a later
                            // success for p2 removes B1 entirely because its inner map is then
                            // empty.
                            if (state.FailedDownloads.ContainsKey(downloadJobCompleted.BoxId))
                            {
                                Dictionary<string, FailedDownload> boxDownloads = new Dictionary<string, FailedDownload>(state.FailedDownloads[downloadJobCompleted.BoxId]);

                                boxDownloads.Remove(downloadJob.Product.UniqueId);

                                // Both levels are copied before editing and the new outer map is
                                // assigned, so the dictionaries the state held before are not
                                // altered by this branch.
                                Dictionary<string, Dictionary<string, FailedDownload>> allDownloads = new Dictionary<string, Dictionary<string, FailedDownload>>(state.FailedDownloads);

                                if (boxDownloads.Values.Count == 0)
                                {
                                    allDownloads.Remove(downloadJobCompleted.BoxId);
                                }
                                else
                                {
                                    allDownloads[downloadJobCompleted.BoxId] = boxDownloads;
                                }

                                state.FailedDownloads = allDownloads;
                            }
                        }
                        else
                        {
                            Dictionary<string, FailedDownload> boxDownloads = null;
                            if (state.FailedDownloads.ContainsKey(downloadJobCompleted.BoxId))
                            {
                                boxDownloads = new Dictionary<string, FailedDownload>(state.FailedDownloads[downloadJobCompleted.BoxId]);
                            }
                            else
                            {
                                boxDownloads = new Dictionary<string, FailedDownload>();
                            }
                            // Keyed by product UniqueId, so a repeated failure for the same box
                            // and product replaces the earlier entry with a new one whose Retrying
                            // is false, ending any retry state.
                            boxDownloads[downloadJob.Product.UniqueId] = new FailedDownload(downloadJob.Exception.NiceMessage(), downloadJob.Product, downloadJobCompleted.BoxId);

                            Dictionary<string, Dictionary<string, FailedDownload>> allDownloads = new Dictionary<string, Dictionary<string, FailedDownload>>(state.FailedDownloads);

                            allDownloads[downloadJobCompleted.BoxId] = boxDownloads;

                            state.FailedDownloads = allDownloads;
                        }
                    }
                    else
                    {
                        var hdDownloadJob = downloadJobCompleted.Job as DownloadHdImage;
                        if (hdDownloadJob != null)
                        {
                            if (downloadJobCompleted.Job.Exception == null)
                            {
                                // Same success handling as the normal branch, applied to
                                // HdFailedDownloads.
                                if (state.HdFailedDownloads.ContainsKey(downloadJobCompleted.BoxId))
                                {
                                    var hdBoxDownloads = state.HdFailedDownloads[downloadJobCompleted.BoxId];
                                    Dictionary<string, FailedDownload> boxDownloads = new Dictionary<string, FailedDownload>(hdBoxDownloads);

                                    boxDownloads.Remove(hdDownloadJob.Product.UniqueId);

                                    Dictionary<string, Dictionary<string, FailedDownload>> allDownloads = new Dictionary<string, Dictionary<string, FailedDownload>>(state.HdFailedDownloads);

                                    if (boxDownloads.Values.Count == 0)
                                    {
                                        allDownloads.Remove(downloadJobCompleted.BoxId);
                                    }
                                    else
                                    {
                                        allDownloads[downloadJobCompleted.BoxId] = boxDownloads;
                                    }

                                    state.HdFailedDownloads = allDownloads;
                                }
                            }
                            else
                            {
                                Dictionary<string, FailedDownload> boxDownloads = null;
                                if (state.HdFailedDownloads.ContainsKey(downloadJobCompleted.BoxId))
                                {
                                    boxDownloads = new Dictionary<string, FailedDownload>(state.HdFailedDownloads[downloadJobCompleted.BoxId]);
                                }
                                else
                                {
                                    boxDownloads = new Dictionary<string, FailedDownload>();
                                }
                                // Same replace-on-failure rule as the normal branch, stored in the
                                // HD map.
                                boxDownloads[hdDownloadJob.Product.UniqueId] = new FailedDownload(hdDownloadJob.Exception.NiceMessage(), hdDownloadJob.Product, downloadJobCompleted.BoxId);

                                Dictionary<string, Dictionary<string, FailedDownload>> allDownloads = new Dictionary<string, Dictionary<string, FailedDownload>>(state.HdFailedDownloads);

                                allDownloads[downloadJobCompleted.BoxId] = boxDownloads;

                                state.HdFailedDownloads = allDownloads;
                            }
                        }
                    }

                    // Stamped for every job completion, even when neither map changed.
                    state.ModifiedDate = DateTime.Now;
                    break;
            }

            return state;
        }

        /// <summary>
        /// Outer key is box id, inner key product UniqueId; the reducer never leaves a box entry
        /// with an empty inner map.
        /// </summary>
        public Dictionary<string, Dictionary<string, FailedDownload>> FailedDownloads { get; set; } = new Dictionary<string, Dictionary<string, FailedDownload>>();
        /// <summary>
        /// Same shape and rules as FailedDownloads, for HD image jobs.
        /// </summary>
        public Dictionary<string, Dictionary<string, FailedDownload>> HdFailedDownloads { get; set; } = new Dictionary<string, Dictionary<string, FailedDownload>>();

        /// <summary>
        /// Starts at DateTime.MinValue; the internal setter keeps changes within the assembly, and
        /// the reducer moves it to DateTime.Now.
        /// </summary>
        public DateTime ModifiedDate { get; internal set; } = DateTime.MinValue;
    }

    /// <summary>
    /// One failed product download for a box: the error text from the job exception's NiceMessage,
    /// plus the product and box needed to build a retry message.
    /// </summary>
    public class FailedDownload
    {
        public FailedDownload(string error, ImageProductSubSection product, string boxId)
        {
            Error = error;
            Product = product;
            BoxId = boxId;
        }

        public string Error { get; }
        public ImageProductSubSection Product { get; }
        public string BoxId { get; }
        /// <summary>
        /// The only mutable member; the reducer sets it on retry, and it returns to false only when
        /// a new failure replaces the object.
        /// </summary>
        public bool Retrying { get; set; }
    }
}
