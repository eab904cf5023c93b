/*
 * Tests the app's CSV exporters: project statistics, telemetry logs, the current borehole's
 * segments, and the fixed templates. Each test opens a Shell and, where needed, puts a project and
 * borehole into the store. It then exports and reads the files back under the Shell's
 * ExportLocation. It also checks which folders were passed to IEnvironment.Open. Tables are given
 * column by column, and the first cell of each column is its header. So Table(["Borehole","BH1"],
 * ["Boxes","12"]) writes the line "Borehole,Boxes" followed by "BH1,12".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments;
using Mitatix.App.Common.Services.CsvExporters;
using MvvmCross.Platform;
using Xunit;

namespace Mitatix.Tests.Common
{
    public class CsvExporterTests
    {
        private static List<Column> Table(params string[][] columns) =>
            columns.Select(cells => new Column { Cells = cells.Select(c => new Cell(c)).ToList() }).ToList();

        /// <summary>
        /// The exporters may return paths with backslashes. These are turned into the platform's
        /// separator, so Path.Combine and comparisons work on any OS.
        /// </summary>
        private static string Native(string path) => path.Replace('\\', Path.DirectorySeparatorChar);

        [Fact]
        public async Task Project_statistics_are_written_row_by_row_into_the_projects_folder()
        {
            using (var shell = new Shell())
            {
                // The expected names show that " (LR)" is dropped from the project name. The
                // folder is "Site A", and the file starts with "Site_A" followed by today's date.
                shell.AddBorehole("Site A (LR)", "BH1");

                var folder = await Mvx.Resolve<IProjectStatisticsExporter>().Export("p1", Table(new[] { "Borehole", "BH1" }, new[] { "Boxes", "12" }));

                var file = Path.Combine(Native(folder), "Site_A-Information_" + DateTime.Now.ToString("yyyy-MM-dd") + ".csv");
                // Every row ends in CRLF, including the last one.
                Assert.Equal("Borehole,Boxes\r\nBH1,12\r\n", File.ReadAllText(file));
                Assert.Equal(Path.Combine(shell.Environment.ExportLocation, "Site A"), Native(folder));
                // The export folder is opened exactly once, and nothing else is opened.
                Assert.Equal(new[] { folder }, shell.Environment.Opened);
            }
        }

        [Fact]
        public async Task Telemetry_logs_are_written_into_the_programs_export_folder()
        {
            using (var shell = new Shell())
            {
                // The telemetry exporter reads nothing from the store, so no borehole is added.
                var folder = await Mvx.Resolve<ITelemetriesExporter>().Export(Table(new[] { "Event", "Start" }, new[] { "Seconds", "1.5" }));

                // Single() requires exactly one file in the folder. Only the "Telemetry-Logs "
                // prefix of its name is checked.
                var file = Directory.GetFiles(Native(folder)).Single();
                Assert.StartsWith("Telemetry-Logs ", Path.GetFileName(file));
                Assert.Equal("Event,Seconds\r\nStart,1.5\r\n", File.ReadAllText(file));
                // Telemetry goes under a "MitaTix" folder, not a project's folder.
                Assert.Equal(Path.Combine(shell.Environment.ExportLocation, "MitaTix"), Native(folder));
            }
        }

        [Fact]
        public async Task A_table_of_fewer_than_two_columns_is_refused()
        {
            using (var shell = new Shell())
            {
                shell.AddBorehole("Site A", "BH1");
                var oneColumn = Table(new[] { "Borehole", "BH1" });

                // Both exporters must throw ArgumentException for a one-column table.
                await Assert.ThrowsAsync<ArgumentException>(() => Mvx.Resolve<IProjectStatisticsExporter>().Export("p1", oneColumn));
                await Assert.ThrowsAsync<ArgumentException>(() => Mvx.Resolve<ITelemetriesExporter>().Export(oneColumn));
                // A refused export opens nothing.
                Assert.Empty(shell.Environment.Opened);
            }
        }

        [Fact]
        public async Task The_current_boreholes_segments_are_written_box_by_box_in_depth_order()
        {
            using (var shell = new Shell())
            {
                // The name "BH 01 (LR)" loses " (LR)" in the folder "BH 01" and in the file
                // "Segments_BH_01.csv". The rows keep the full name.
                var borehole = shell.AddBorehole("Site A", "BH 01 (LR)");
                // The deeper box is added first, so the sorted output cannot come from insertion
                // order. B1's segment is given as 2 to 1 on purpose.
                borehole.Boxes["deep"] = Box("B2", new SegmentState { StartDepth = 10, EndDepth = 12 });
                borehole.Boxes["shallow"] = Box("B1", new SegmentState { StartDepth = 2, EndDepth = 1 });
                var store = shell.Store;
                var exporter = Mvx.Resolve<ISegmentExporter>();
                // No navigation state selects a borehole yet, so Export returns null and writes
                // nothing.
                Assert.Null(await exporter.Export());

                // Selects project p1 and borehole bh1, the ones AddBorehole used.
                store.State.NavigationState = new NavigationState(null, "p1", "bh1");
                var folder = await exporter.Export();

                var rows = File.ReadAllLines(Path.Combine(Native(folder), "Segments_BH_01.csv"));
                // The second column of each data row is "<borehole>_<box>", in depth order: B1,
                // then B2.
                Assert.Equal(new[] { "BH 01 (LR)_B1", "BH 01 (LR)_B2" }, rows.Skip(1).Select(r => r.Split(',')[1]));
                // B1's segment was given from 2 to 1. Its row's third and fourth columns read "1"
                // and "2", so the smaller depth is written first.
                Assert.Equal(new[] { "1", "2" }, rows[1].Split(',').Skip(2).Take(2));
                Assert.Equal(Path.Combine(shell.Environment.ExportLocation, "Site A", "BH 01"), Native(folder));
            }
        }

        [Fact]
        public void A_template_goes_into_the_templates_folder_and_a_failed_write_is_shown_not_opened()
        {
            using (var shell = new Shell())
            {
                // These template exports are synchronous and return nothing.
                var exporter = Mvx.Resolve<IExampleExporter>();
                exporter.ExportBoundaryReportTemplate();
                var template = Path.Combine(shell.Environment.ExportLocation, "CsvTemplates", "BoundaryReportTemplate.csv");
                Assert.Equal("Borehole,From Depth,To Depth,Boundary Class", File.ReadAllText(template));
                Assert.Single(shell.Environment.Opened);

                // Replaces the templates folder with a file of the same name, so the next template
                // cannot be written there.
                Directory.Delete(Path.GetDirectoryName(template), true);
                File.WriteAllText(Path.GetDirectoryName(template), "a file where the folder goes");
                exporter.ExportLithologyTemplate();

                // The failed write is reported once through IErrorNotifier, and the count of
                // opened folders stays at one.
                Assert.Single(shell.Errors.Errors);
                Assert.Single(shell.Environment.Opened);
            }
        }

        /// <summary>
        /// Builds a 100×20 box whose segments are already marked as loaded through
        /// SegmentsStateObject.Success.
        /// </summary>
        private static BoxState Box(string name, params SegmentState[] segments)
        {
            var box = new BoxState { Name = name, Dimensions = new ImageDimensions { Width = 100, Height = 20 } };
            box.SegmentsStateObject.Success(segments.ToList());
            return box;
        }
    }
}
