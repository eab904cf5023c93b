/*
 * Tests the report exporter and two report formatters. The exporter tests run in a Shell with a
 * borehole in the store. One test replaces the report retriever with a stub that returns fixed
 * CSV. The other writes an imported report's file into the file store. The formatter tests call
 * Execute directly on strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Services.Report;
using Mitatix.App.Common.Services.Report.ReportFormatters;
using MvvmCross.Platform;
using Xunit;

namespace Mitatix.Tests.Common
{
    public class ReportTests
    {
        [Fact]
        public async Task A_borehole_report_is_exported_sorted_by_depth_and_cleaned_with_its_legend()
        {
            using (var shell = new Shell())
            {
                shell.AddBorehole("Site A", "BH1");
                // Registering after the Shell replaces the app's retriever. The CSV has its rows
                // out of depth order and a "null" cell.
                Shell.Register<ICsvReportRetriever>(new Reports("Borehole,Depth,Quartz\nBH1,2,null\nBH1,1,0.5"));
                // The interval name and the sensor reappear in the output. The file name starts
                // "(1m)_", and the folder is "SWIR".
                var request = new ReportExportRequestParams("bh1", Sensor.Swir, "Quartz", null) { IntervalName = "1m" };

                var folder = await Mvx.Resolve<IReportExporter>().Export(request);

                var file = Path.Combine(shell.Environment.ExportLocation, "Site A", "BH1", "SWIR", "(1m)_BH1_Quartz_SWIR.csv");
                // Rows are sorted by depth (1, then 2) and "null" is blanked. Lines are joined
                // with Environment.NewLine, with no newline after the last row.
                Assert.Equal("Borehole,Depth,Quartz" + Environment.NewLine + "BH1,1,0.5" + Environment.NewLine + "BH1,2,", File.ReadAllText(file));
                Assert.Equal(new[] { folder }, shell.Environment.Opened);
                // The legend is written once, named after the report file with "_Legend" added.
                Assert.Equal(new[] { "(1m)_BH1_Quartz_SWIR_Legend" }, shell.Print.Legends);
            }
        }

        [Fact]
        public async Task An_imported_report_of_an_unknown_borehole_is_skipped_and_the_batch_goes_on()
        {
            using (var shell = new Shell())
            {
                shell.AddBorehole("Site A", "BH1");
                var known = new ImportedReport { Id = "r1", Name = "Logged", BoreholeId = "bh1" };
                // The borehole "gone" is not in the store, so this report cannot be placed.
                var unknown = new ImportedReport { Id = "r2", Name = "Lost", BoreholeId = "gone" };
                Directory.CreateDirectory(shell.FileStore.NativePath("Mitatix/ImportedReports"));
                // The known report's Path is resolved inside the file store's root, where the
                // exporter reads it.
                File.WriteAllText(shell.FileStore.NativePath(known.Path), "From,To,Rock\n0,1,granite");

                // The unknown report comes first, so skipping it must not end the batch.
                var folder = await Mvx.Resolve<IReportExporter>().ExportImportedReports(new[] { unknown, known }, new List<IMineralColour>());

                Assert.True(File.Exists(Path.Combine(folder.Replace('\\', '/'), "BH1_Logged_Lithology Data.csv")));
            }
        }

        [Theory]
        [InlineData("a\r\nb")]
        [InlineData("a\nb")]
        [InlineData("a\rb")]
        [InlineData("a\0\nb")]
        public void Every_line_ending_becomes_the_target_one_and_nulls_go(string input)
        {
            // CRLF, a lone LF and a lone CR all become CRLF, and the NUL character is removed.
            Assert.Equal("a\r\nb", new LineEndingNormalizerFormatter("\r\n").Execute(input));
        }

        [Fact]
        public void Null_like_values_are_blanked_below_the_header_in_any_case()
        {
            var nl = Environment.NewLine;
            // The header cell "null" is kept. The trailing blank lines are removed in the output.
            var report = "Borehole,null" + nl + "BH1,NULL,#N/A,Infinity,NaN,0.5" + nl + nl;

            // null, NULL, #N/A, Infinity and NaN below the header become empty cells. Real values
            // such as 0.5 are kept.
            Assert.Equal("Borehole,null" + nl + "BH1,,,,,0.5", new NullToEmptyStringReportFormatter().Execute(report));
        }

        private class Reports : ICsvReportRetriever
        {
            private readonly string _csv;
            public Reports(string csv) { _csv = csv; }
            /// <summary>
            /// The exporter only uses this method. The other two throw if called.
            /// </summary>
            public Task<string> ForBoreholeToBeExported(IFileKey fileKey, string boreholeName) => Task.FromResult(_csv);
            public Task<IFile> ReportFileFor(IFileKey fileKey) => throw new NotSupportedException();
            public Task<CsvParser> ForBorehole(IFileKey fileKey) => throw new NotSupportedException();
        }
    }
}
