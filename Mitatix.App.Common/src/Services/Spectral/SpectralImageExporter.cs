/*
 * Exports a box's class mean spectral library for one sensor and classification level into a
 * folder under the environment's export location. Export looks up the project, borehole and box in
 * the app store and picks the box's class group that matches the sensor and level name.
 * ActualExport then builds the folder path, queues a download job and returns that folder, which
 * Export opens. When the job reports Done, its handler reads the library header, rewrites the
 * spectra names from the mineral class mappings and writes it as a .hdr file, then copies the
 * library data beside it as a .slb file.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.JobManager;
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.SpectralOperations;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.Services.Spectral
{
    public class SpectralImageExporter : ISpectralImageExporter
    {
        private readonly IEnvironment _environment;
        private readonly IMvxFileStore _fileStore;
        private readonly IImageProductDownloader _imageFilePathProvider;
        private readonly IJobManager _jobManager;
        private readonly IStore<AppState> _store;
        private readonly IMvxMessenger _messenger;
        private readonly ISpectralFileRetriever _spectralFileRetriever;

        /// <summary>
        /// Matches "spectra names", at most one whitespace character on each side of '=', and a
        /// braced block. Singleline lets '.' cross newlines, so a multi-line list still matches,
        /// and the lazy group stops at the first '}'.
        /// </summary>
        private Regex spectraNames = new Regex(@"spectra names\s?=\s?{(.*?)}", RegexOptions.Singleline);

        public SpectralImageExporter(IMvxFileStore fileStore, IImageProductDownloader imageFilePathProvider, IEnvironment environment, IJobManager jobManager, IMvxMessenger messenger, ISpectralFileRetriever spectralFileRetriever, IStore<AppState> store)
        {
            _fileStore = fileStore;
            _imageFilePathProvider = imageFilePathProvider;
            _environment = environment;
            _jobManager = jobManager;
            _messenger = messenger;
            _store = store;
            _spectralFileRetriever = spectralFileRetriever;
        }

        public string Export(string projectId, string boreholeId, string boxId, Sensor sensor, ClassificationGroup classificationGroup)
        {
            // Any missing id returns null before the store is read, so nothing is opened.
            if (projectId == null) return null;
            if (boreholeId == null) return null;
            if (boxId == null) return null;

            ProjectState project = AppStateSelectors.GetProject(_store.State, projectId);
            BoreholeState borehole = AppStateSelectors.GetBorehole(_store.State, projectId, boreholeId);
            BoxState box = AppStateSelectors.GetBox(_store.State, projectId, boreholeId, boxId);

            // The class group must match both the sensor and the classification group's
            // SOMLEVELNAME. If several match, the first in the dictionary's value order is used.
            MultiSomClassGroupState classGroup = box.ClassGroups.Values.FirstOrDefault(x => x.Sensor == sensor && x.SomLevel == classificationGroup.SOMLEVELNAME);

            string exportLocation = ActualExport(project, borehole, box, classGroup, classificationGroup);
            // The folder is opened only when a path came back; a swallowed not-found error returns
            // null and opens nothing.
            if (exportLocation != null) _environment.Open(exportLocation);

            return exportLocation;
        }

        public string ActualExport(ProjectState project, BoreholeState borehole, BoxState box, MultiSomClassGroup classGroup, ClassificationGroup classificationGroup)
        {
            try
            {
                SpectralClassificationState spectralClassificationState = borehole.SpectralClassification;
                var projectName = project.Name;
                var boreholeName = borehole.Name;
                var boxName = box.Name;
                var classGroupName = classGroup.Name;
                var sensorName = classGroup.SensorName;
                var somLevelName = GetSomLevelName(classificationGroup, project);

                SpectralClassificationFilter spectralClassificationFilter = spectralClassificationState.SelectedSpectralClassificationFilter.Object;

                // The mappings come from the currently selected classification filter. The same
                // collection object is read again by the job handler, so the header reflects its
                // contents when the job finishes.
                MvxObservableCollection<EditableMineralClassMappingDisplay> classMappings = spectralClassificationState.EditableMineralClassMappings.Object[spectralClassificationFilter];

                var destPath = GetDestinationPath(projectName, boreholeName, sensorName, somLevelName);

                ExportClassMeanLibrary(box, classGroup, destPath, boreholeName, sensorName, somLevelName, classMappings);

                // Returns as soon as the job is queued; the header and library files are written
                // from the job's JobsDone handler.
                return _environment.ConfirmPathExists(destPath);
            }
            catch (NotSupportedException)
            {
                return null;
            }
            catch (HttpNotFound)
            {
                return null;
            }
            catch (HttpRequestException ex)
            {
                // The exception is swallowed only when its message starts with "Not Found" or
                // contains "404", and that case falls through to return null; any other
                // HttpRequestException is rethrown.
                if (!ex.Message.StartsWith("Not Found") && !ex.Message.Contains("404")) throw;
            }
            return null;
        }

        private void ExportClassMeanLibrary(BoxState boxState, MultiSomClassGroup classGroup, string destPath, string boreholeName, string sensorName, string somLevelName, MvxObservableCollection<EditableMineralClassMappingDisplay> classMappings)
        {
            var downloadClassMeanLibraryForClassGroup = new DownloadClassMeanLibraryForClassGroup(_spectralFileRetriever, boxState._id, classGroup) { JobPriority = JobPriority.UserRequested };

            // The handler writes files only when the sender is this job type and its status is
            // Done; any other status leaves the folder untouched.
            downloadClassMeanLibraryForClassGroup.JobsDone += async (s, e) =>
            {
                var job = s as DownloadClassMeanLibraryForClassGroup;
                if (job != null && job.Status == JobStatus.Done)
                {
                    var hdr = await job.LibraryHeader.ReadAsString();
                    
                    var newHdr = UpdateHeader(hdr, classMappings);
                    var hdrName = GetClassMeanLibraryFileName(boreholeName, sensorName, somLevelName, true);
                    // The rewritten header is written before the library data is copied, and both
                    // land in the same destination folder.
                    CreateFile(newHdr, destPath, hdrName);

                    var slbName = GetClassMeanLibraryFileName(boreholeName, sensorName, somLevelName, false);
                    await CopyFile(job.LibraryData, destPath, slbName);
                }
            };

            _jobManager.AddJob(downloadClassMeanLibraryForClassGroup);
        }

        private string UpdateHeader(string header, MvxObservableCollection<EditableMineralClassMappingDisplay> classMappings)
        {
            if (spectraNames.Match(header).Success)
            {
                StringBuilder names = new StringBuilder();

                // The highest class number across all mappings sets how many names the list holds;
                // Max needs at least one class number to exist.
                var endingIndex = classMappings.SelectMany(x => x.ClassNumbers.Select(y => y.Number)).Max();

                // Example: mappings A with {1} and B with {3} give "A, " for class 1, "null, " for
                // class 2 and "B" for class 3, so the result is "A, null, B".
                for (int @class = 1; @class <= endingIndex; @class++)
                {
                    // When several mappings claim the same class number, the first one in the
                    // collection supplies the title.
                    var mapping = classMappings.FirstOrDefault(x => x.ClassNumbers.Any(y => y.Number == @class));
                    if (mapping != null)
                    {
                        names.Append(mapping.Title);
                        // Because endingIndex is a class number that some mapping holds, the last
                        // class always takes this branch, so the list never ends with a separator.
                        if (@class != endingIndex) names.Append(", ");
                    }
                    else
                    {
                        names.Append("null, ");
                    }
                }

                // Every matched block is replaced with the same rebuilt list, written with
                // normalized spacing around '='.
                return spectraNames.Replace(header, "spectra names = {" + names + "}");
            }
            // A header with no spectra names block is written unchanged.
            return header;
        }

        private string GetSomLevelName(ClassificationGroup classificationGroup, ProjectState project)
        {
            // A project alias for the library's file type wins over the group title.
            var anyAlias = project.FileTypeAliases.FirstOrDefault(x => x.FileTypeID == classificationGroup.LIB_FILETYPEID);
            if (anyAlias == null) return classificationGroup.GROUPTITLE;
            return anyAlias.AliasDisplayName;
        }

        private async Task CopyFile(IFile file, string destinationPath, string fileName)
        {
            var path = await file.Path();
            // The folder is confirmed again for each file, and the name is joined with a backslash
            // separator.
            var destination = _environment.ConfirmPathExists(destinationPath) + "\\" + fileName;
            // The copy overwrites any existing file, so repeating an export replaces the earlier
            // library data.
            _fileStore.TryCopy(path, destination, true);
        }

        private void CreateFile(string contents, string destinationPath, string fileName)
        {
            var destination = _environment.ConfirmPathExists(destinationPath) + "\\" + fileName;
            _fileStore.WriteFile(destination, contents);
        }

        private string GetDestinationPath(string projectName, string boreholeName, string sensorName, string somLevelName)
        {
            var exportLocationForCurrentDrive = _environment.ExportLocation;
            // Example: export location "E:\Exports", project "P", borehole "BH1", sensor "SWIR",
            // level "L2" give "E:\Exports\P\BH1\Spectral\SWIR\L2".
            var destinationPath = exportLocationForCurrentDrive + "\\" + projectName + "\\" + boreholeName + "\\" + "Spectral" + "\\" + sensorName + "\\" + somLevelName;
            // " (LR)" is removed anywhere in the whole path, including the export location and
            // project name, not only from the sensor.
            return destinationPath.Replace(" (LR)", "");
        }


        private string GetClassMeanLibraryFileName(string boreholeName, string sensorName, string somLevelName, bool hdr)
        {
            var ext = hdr ? "hdr" : "slb";
            var imageExportType = "Class Mean Library";

            // Example: "BH 1", "SWIR (LR)", "Level 2", hdr → "BH 1_SWIR (LR)_Level 2_Class Mean
            // Library.hdr" → "BH_1_SWIR_(LR)_Level_2_Class_Mean_Library.hdr" →
            // "BH_1_SWIR_Level_2_Class_Mean_Library.hdr". That name has no listed characters left,
            // so FileFriendlyName keeps it.
            var someName = boreholeName + "_" + sensorName + "_" + somLevelName + "_" + imageExportType + "." + ext;
            someName = someName.Replace(" ", "_");
            // This runs after spaces become underscores, so only the underscored form "_(LR)" can
            // match here.
            someName = someName.Replace("_(LR)", "");
            return FileFriendlyName(someName);
        }

        private string GetBoxImageFileName(string boreholeName, string boxName, string sensorName, string somLevelName, bool hdr)
        {
            var ext = hdr ? "hdr" : "img";
            var imageExportType = "Box Image";

            // Uses the same naming scheme as the class mean library, with the box name added and
            // "img" instead of "slb" for the data file.
            var someName = boreholeName + "_" + boxName + "_" + sensorName + "_" + somLevelName + "_" + imageExportType + "." + ext;
            someName = someName.Replace(" ", "_");
            someName = someName.Replace("_(LR)", "");
            return FileFriendlyName(someName);
        }

        private string FileFriendlyName(string input)
        {
            char[] invalidFileNameChars = new[]
            {
                '*', '"', '?', '\\', '/', '<', '>', '|', ':', '(', ')', '$'
            };
            // Each run of listed characters becomes a single underscore, and leading or trailing
            // ones vanish: "a:/b" → "a_b", "(x)" → "x". '.' is not in the list, so the extension
            // survives.
            string[] v = input.Split(invalidFileNameChars, StringSplitOptions.RemoveEmptyEntries);
            return string.Join("_", v);
        }
    }
}
