/*
 * Exports the segments of the currently selected borehole as a CSV file and opens the folder it
 * was written to. The public Export reads the project and borehole ids from the navigation state
 * in the store and converts the borehole's boxes into one row per segment. It writes the text
 * under the export location in a project and borehole subfolder. It returns that folder path, or
 * null when no project or borehole is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using MvvmCross.Plugins.File;
using IXTADOR.Shared.Services.Files;

namespace Mitatix.App.Common.Services.CsvExporters
{
    public class SegmentExporter : ISegmentExporter
    {
        private readonly IEnvironment _environment;
        private readonly IMvxFileStore _fileStore;
        /// <summary>
        /// Source of the navigation state and of the project and borehole data read on each export.
        /// </summary>
        private readonly IStore<AppState> _store;

        public SegmentExporter(IMvxFileStore fileStore, IEnvironment environment, IStore<AppState> store)
        {
            _fileStore = fileStore;
            _environment = environment;
            _store = store;
        }

        public async Task<string> Export()
        {

            // Both ids are needed to find the borehole, so a missing selection ends the export
            // before any file is touched.
            if (_store.State.NavigationState.ProjectId == null || _store.State.NavigationState.BoreholeId == null)
            {
                return null;
            }
            var project = AppStateSelectors.GetProject(_store.State, _store.State.NavigationState.ProjectId);
            var borehole = AppStateSelectors.GetBorehole(_store.State, _store.State.NavigationState.BoreholeId);

            var csv = ConvertToCsv(borehole.Boxes.Values.ToList(), borehole.Name);

            // ConfigureAwait(false) means the folder is opened on whatever thread the write
            // completes on.
            var path = await Export(csv, project, borehole).ConfigureAwait(false);
            if (path != null)
            {
                _environment.Open(path);
            }
            return path;
        }

        /// <summary>
        /// Returns the folder rather than the file path, so the caller opens the folder.
        /// </summary>
        private async Task<string> Export(string csv, ProjectState project, BoreholeState borehole)
        {
            var dest = GetDestinationPath(project.Name, borehole.Name);
            var file = GetFileName(borehole.Name);

            var exportPath = $"{dest}\\{file}";

            _fileStore.EnsureFolderExists(dest);
            _fileStore.WriteFile(exportPath, csv);

            return dest;
        }

        private string GetDestinationPath(string projectName, string boreholeName)
        {
            // The " (LR)" removal runs on the whole joined path, so it strips that text from the
            // export location and project name as well as the borehole name.
            return $"{_environment.ExportLocation}\\{projectName}\\{boreholeName}".Replace(" (LR)", "");
        }

        private static string GetFileName(string boreholeName)
        {
            const string extension = "csv";
            // " (LR)" is removed before spaces become underscores; in the other order it would
            // have turned into "_(LR)" and no longer match. For example, borehole "BH 1 (LR)"
            // gives "Segments_BH_1.csv".
            return ($"Segments_{boreholeName}.{extension}").Replace(" (LR)", "").Replace(" ", "_");
        }
        
        private static string ConvertToCsv(IEnumerable<BoxState> boxes, string boreholeName)
        {
            var segmentCsvModels = new List<SegmentCsvModel>();
            // Boxes are ordered by the shallowest depth of their segments, and a box with no
            // segments sorts as depth 0.
            foreach (var box in boxes.OrderBy(x => GetStartDepth(x.SegmentsState)))
            {
                segmentCsvModels.AddRange(Convert(box, boreholeName));
            }


            // The header row comes from SegmentCsvModel.
            return CsvConverter.SerializeObjects(segmentCsvModels, CsvConverter.Separator, header: true);
        }

        private static double GetStartDepth(IEnumerable<SegmentState> segments)
        {
           // The cast to a nullable lets FirstOrDefault return null for an empty sequence instead
           // of a default segment with zero depths.
           var earliestSegment = segments.OrderBy(x => x.StartDepth).Cast<SegmentState?>().FirstOrDefault();
            if (!earliestSegment.HasValue)
            {
                return 0;
            }

            // The segment may run in either direction, so the smaller of its two depths is used. A
            // segment from 12.5 to 10.0 yields 10.0.
            return earliestSegment.Value.StartDepth < earliestSegment.Value.EndDepth 
                ? earliestSegment.Value.StartDepth 
                : earliestSegment.Value.EndDepth;
        }
        private static double GetEndDepth(IEnumerable<SegmentState> segments)
        {
            var earliestSegment = segments.OrderByDescending(x => x.EndDepth).Cast<SegmentState?>().FirstOrDefault();
            if (!earliestSegment.HasValue)
            {
                // A box with no segments adds no rows in Convert, so this value never reaches the
                // CSV.
                return 10000000;
            }

            // Picks the segment with the largest EndDepth and returns the larger of its two
            // depths, mirroring GetStartDepth.
            return earliestSegment.Value.StartDepth > earliestSegment.Value.EndDepth
                ? earliestSegment.Value.StartDepth
                : earliestSegment.Value.EndDepth;
        }

        private static List<SegmentCsvModel> Convert(BoxState box, string boreholeName)
        {
            var segmentCsvModels = new List<SegmentCsvModel>();
            // Every row of a box carries the same box start and end depth, computed once from all
            // of its segments.
            var boxStartDepth = GetStartDepth(box.SegmentsState);
            var boxEndDepth = GetEndDepth(box.SegmentsState);

            foreach (var segment in box.SegmentsState.OrderBy(x => x.StartDepth))
            {
                double originalImageHeight = 0;
                double originalImageWidth = 0;

                //This code ensures that we back fill the original image dimensions for segmentation from before the images were being encoded and picked up off the service
                if (box.Dimensions == null)
                {
                    // Rebuilds the image size from the segment's pixel and percent end positions.
                    // For example, PixelEndX 900, SegmentWidth 200 and PercentEndX 0.5 give (900 +
                    // 100) / 0.5 = 2000.
                    originalImageWidth = ((segment.PixelEndX + (segment.SegmentWidth/2))/segment.PercentEndX);
                    originalImageHeight = (segment.PixelEndY)/segment.PercentEndY;
                }
                else
                {
                    originalImageHeight = box.Dimensions.Height;
                    originalImageWidth = box.Dimensions.Width;
                }

                segmentCsvModels.Add(new SegmentCsvModel
                {
                    Borehole = boreholeName,
                    Box = $"{boreholeName}_{box.Name}",
                    BoxStartDepth = boxStartDepth,
                    BoxEndDepth = boxEndDepth,
                    IsExcluded = segment.IsExcluded,
                    OriginalImageHeight = (int)Math.Floor(originalImageHeight),
                    OriginalImageWidth = (int)Math.Floor(originalImageWidth),
                    PixelSize = segment.PixelSizeMm,
                    SegmentEndDepth = segment.EndDepth,
                    SegmentEndPercX = segment.PercentEndX,
                    SegmentEndPercY = segment.PercentEndY,
                    SegmentStartDepth = segment.StartDepth,
                    SegmentStartPercX = segment.PercentStartX,
                    SegmentStartPercY = segment.PercentStartY,
                    SegmentWidthPerc = segment.PercentWidth
                });
            }

            return segmentCsvModels;
        }
    }
}
