/*
 * Exports a layer's images for the box or borehole currently selected in the app store into a
 * project, borehole, sensor and layer folder under the environment's export location. Each box
 * becomes a background download job, held in the shared _jobs set until its JobsDone handler
 * copies or rotates the downloaded file into that folder. Each file is named from the layer,
 * borehole, box and depth range. A single-box export returns as soon as its job is queued, while a
 * borehole export waits until the set is empty. The resulting folder is then opened and a
 * LayerExported message is published.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.JobManager;
using IXTADOR.Shared.Services.JobManager.Jobs;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Jobs;
using Mitatix.App.Common.MvxMessages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Services.Image
{
    public class ImageExporter : IImageExporter
    {
        private readonly IEnvironment _environment;
        private readonly IMvxFileStore _fileStore;
        private readonly IImageProductDownloader _imageFilePathProvider;
        private readonly IJobManager _jobManager;
        private readonly IStore<AppState> _store;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Jobs queued but not yet finished, guarded by a lock on the set itself; entries are added
        /// when a job is queued and removed in JobDoneEvent.
        /// </summary>
        private readonly HashSet<BaseFileDownloadJob> _jobs = new HashSet<BaseFileDownloadJob>();

        public ImageExporter(IMvxFileStore fileStore,
                             IImageProductDownloader imageFilePathProvider,
                             IEnvironment environment,
                             IJobManager jobManager,
                             IMvxMessenger messenger,
                             IStore<AppState> store)
        {
            _fileStore = fileStore;
            _imageFilePathProvider = imageFilePathProvider;
            _environment = environment;
            _jobManager = jobManager;
            _messenger = messenger;
            _store = store;
        }

        public string Export(ImageProductSubSection product, ConfiguredLayer layer)
        {
            string filePath = null;

            // Without a selected project or borehole, nothing is exported, opened or published.
            if (_store.State.NavigationState.ProjectId == null)
                return null;

            if (_store.State.NavigationState.BoreholeId == null)
                return null;

            var project = _store.State.GetProject(_store.State.NavigationState.ProjectId);
            var borehole = _store.State.GetBorehole(_store.State.NavigationState.BoreholeId);
            var box = _store.State.GetBox(_store.State.NavigationState.BoxId);
            
            // With no box selected, every box of the borehole is exported instead.
            if (box != null)
            {
                filePath = Export(box, borehole, project, layer);
                if (filePath != null)
                {
                    _environment.Open(filePath);
                }
            }
            else
            {
                filePath = Export(borehole, project, layer);
                if (filePath != null)
                {
                    _environment.Open(filePath);
                }
                
            }

            // Built without the layer-name segment that GetDestinationPath appends, so the
            // published path points at the sensor folder.
            var destinationFolder = _environment.ExportLocation + "\\" + project.Name + "\\" + borehole.Name + "\\" + layer.SensorName;
            _messenger.Publish(new LayerExported(this, layer, destinationFolder, borehole));
            return filePath;
        }

        private string Export(BoxState box, BoreholeState borehole, ProjectState project, ConfiguredLayer product)
        {
            if (box == null)
            {
                return null;
            }
            
            try
            {
                var destPath = GetDestinationPath(product, project.Name, borehole.Name);


                // A product with an HD id is fetched with DownloadHdImage and saved as .jpg; any
                // other product uses DownloadNormalImage and .png, matching GetFileName.
                if (product.Product.HdProductId != null)
                {
                    var job = new DownloadHdImage(product.Product, _imageFilePathProvider, box._id)
                    {
                        JobPriority = JobPriority.Background
                    };
                    job.JobsDone += (s, e) =>
                    {
                        // The file name is worked out only when the job finishes, from the box
                        // values captured by the lambda.
                        var fileName = GetFileName(product, borehole.Name, box.Name, box.BoxStart.ToString(), box.BoxEnd.ToString());
                        // Rotations of 90 or 180 set the rotate flag, which sends the file through
                        // RotateAndSave instead of a plain copy.
                        JobDoneEvent(s, destPath, fileName, box.Rotation == 90 || box.Rotation == 180);
                    };
                    // Added to the set before the job manager sees the job: if the job could
                    // finish first, its Remove would find nothing, and the later Add would leave
                    // an entry that keeps the borehole export waiting.
                    lock (_jobs) _jobs.Add(job);
                    _jobManager.AddJob(job);
                    // Returns the folder at once; the file itself appears there only after the job
                    // completes.
                    return _environment.ConfirmPathExists(destPath);
                }
                
                var normalJob = new DownloadNormalImage(product.Product, _imageFilePathProvider, box._id)
                {
                    JobPriority = JobPriority.Background
                };
                normalJob.JobsDone += (s, e) =>
                {
                    var fileName = GetFileName(product, borehole.Name, box.Name, box.BoxStart.ToString(), box.BoxEnd.ToString());
                    JobDoneEvent(s, destPath, fileName, box.Rotation == 90 || box.Rotation == 180);
                };
                lock (_jobs) _jobs.Add(normalJob);
                _jobManager.AddJob(normalJob);
                return _environment.ConfirmPathExists(destPath);
            }
            catch (NotSupportedException e)
            {
                return null;
            }
            catch (IXTADOR.Shared.Services.HttpNotFound e)
            {
                // box doesn't have product, skip
                return null;
            }
            catch (HttpRequestException httpRequestException)
            {
                // Missing products that surface only as a generic HTTP failure are recognised from
                // the message text, either a "Not Found" prefix or "404" anywhere; any other HTTP
                // failure propagates.
                if (httpRequestException.Message.StartsWith("Not Found") || httpRequestException.Message.Contains("404"))
                {
                    // box doesn't have product, skip
                    return null;
                }
                throw;
            }
        }

        private void JobDoneEvent(object sender, string destinationPath, string fileName, bool rotateBy180)
        {
            var job = sender as BaseFileDownloadJob;
            if (job == null)
                return;
            // Removed before the FilePath check, so a download that produced no file still lowers
            // the pending count.
            lock (_jobs) _jobs.Remove(job);
            if (job.FilePath == null)
                return;
            var sourceFilePath = job.FilePath;
            // Confirms the folder again when the job completes and appends the file name with a
            // backslash.
            var destPath = _environment.ConfirmPathExists(destinationPath) + "\\" + fileName;
            if (rotateBy180)
            {
                _environment.RotateAndSave(sourceFilePath, destPath);
                return;
            }

            // Overwrite is enabled, so exporting the same layer again replaces the earlier files.
            _fileStore.TryCopy(sourceFilePath, destPath, true);
        }

        private string Export(BoreholeState borehole, ProjectState project, ConfiguredLayer product)
        {
            var destinationPath = GetDestinationPath(product, project.Name, borehole.Name);

            // Keeps the last non-null box result; if no box yields a path, it stays empty.
            var result = "";
            foreach (var box in borehole.Boxes.Values)
            {
                var thisResult = Export(box, borehole, project, product);
                if (thisResult != null)
                {
                    result = thisResult;
                }
            }

            // Spins until the shared set is empty, which also counts jobs queued by any other
            // export still running, not only this borehole's.
            while (PendingJobCount() > 0)
            {
            }

            // An empty result always passes StartsWith, so the computed path is returned
            // unchanged; otherwise the result is cut just after the first occurrence of the
            // borehole name, e.g. "E:\Out\P1\BH7\S\L" with borehole "BH7" gives "E:\Out\P1\BH7".
            if (!destinationPath.StartsWith(result))
            {
                var longToIndex = result.IndexOf(borehole.Name) + borehole.Name.Length;
                destinationPath = result.Substring(0, longToIndex);
            }

            return destinationPath;
        }

        private int PendingJobCount()
        {
            lock (_jobs)
            {
                return _jobs.Count;
            }
        }

        /// <summary>
        /// The layer segment is the full title when the workspace overrides it and the product
        /// alias otherwise, made file-friendly; any " (LR)" text in the finished path is then
        /// removed.
        /// </summary>
        private string GetDestinationPath(ConfiguredLayer product, string projectName, string boreholeName)
        {            
            return
                (_environment.ExportLocation +
                 "\\" +
                 projectName +
                 "\\" +
                 boreholeName +
                 "\\" +
                 product.SensorName +
                 "\\" +
                 FileFriendlyName(product.HasWorkspaceOverride ? product.FullTitle : product.Product.AliasName)).Replace(" (LR)", "");
        }
        
        private string GetFileName(ConfiguredLayer product, string boreholeName, string boxName, string fromDepth, string toDepth)
        {
            var ext = product.Product.HdProductId != null ? "jpg" : "png";
            var filename = (product.FullTitle + "_" + boreholeName + "_" + boxName + "@" + fromDepth + "_" + toDepth + "." + ext);
            filename = filename.Replace(" (LR)", "");
            filename = filename.Replace(" ", "_");
            return FileFriendlyName(filename);
        }

        private string FileFriendlyName(string input)
        {
            char[] invalidChars = new[] { '*','"', '?', '\\', '/' , '<', '>', '|', ':', '(', ')', '$'};
            // Dropping the empty pieces collapses a run of these characters into a single
            // underscore and removes leading and trailing ones, e.g. "a:/b" becomes "a_b" and
            // "(LR)" becomes "LR".
            string[] newInput = input.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries);
            var result = string.Join("_", newInput);
            return result;
        }

        
    }
}
