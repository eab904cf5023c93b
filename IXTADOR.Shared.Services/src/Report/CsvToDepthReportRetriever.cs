/*
 * Builds depth-indexed reports from CSV text that is either passed in directly or fetched by file
 * key through the injected ICsvReportRetriever. The Class, ClusteredCoreLog and ThreeBand types
 * take a categorical path: each distinct value of one column becomes its own series of from/to
 * segments, and a white series marks gaps. Every other type takes a numeric path: depth or from/to
 * columns are found by header name, duplicate or overlapping depths are sanitised, and each later
 * column becomes a series through a series builder. Numeric reports are then coloured across a
 * rainbow spectrum. The type also turns CSV depth columns into plain interval lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace IXTADOR.Shared.Services.Report
{
    public class CsvToDepthReportRetriever : IDepthReportRetriever
    {
        /// <summary>
        /// Only ReportForBorehole uses this; the other public methods parse the string they are
        /// given.
        /// </summary>
        private readonly ICsvReportRetriever _csvReportRetriever;
        /// <summary>
        /// Used both as the gap series' display name and as its key in the class path's series
        /// lookup.
        /// </summary>
        private const string GapSeriesName = "NO DATA";

        public CsvToDepthReportRetriever(ICsvReportRetriever retriever)
        {
            _csvReportRetriever = retriever;
        }

        /// <summary>
        /// Returns null when the CSV lacks the columns its path needs. For the numeric path, zero
        /// counts as missing only for SingleSeriesSelection, and the chip flag is always passed as
        /// false.
        /// </summary>
        public DefaultDepthReport ReportForData(string data, ReportType reportType)
        {
            var csvParser = new CsvParser(data);
            DefaultDepthReport report;

            if (reportType == ReportType.Class || reportType == ReportType.ClusteredCoreLog || reportType == ReportType.ThreeBand)
            {
                report = ExtractClassReport(csvParser);
            }
            else
            {
                report = ExtractDepthReport(csvParser, reportType == ReportType.SingleSeriesSelection, false);
            }

            if (report == null)
            {
                return null;
            }

            // The extractors do not know the requested type, so it is stamped on the report only
            // after extraction succeeds.
            report.ReportType = reportType;
            return report;
        }

        /// <summary>
        /// Uses the same dispatch as ReportForData, but the zero-is-null and chip flags come from
        /// the request. Returns null when the retriever yields no parser for the key or when
        /// extraction finds no usable columns.
        /// </summary>
        public async Task<DefaultDepthReport> ReportForBorehole(IReportRetrievalRequest retrievalRequest)
        {
            var csvParser = await _csvReportRetriever.ForBorehole(retrievalRequest.FileKey);

            if (csvParser == null)
            {
                return null;
            }

            DefaultDepthReport report;

            if (retrievalRequest.ReportType == ReportType.Class || retrievalRequest.ReportType == ReportType.ClusteredCoreLog || retrievalRequest.ReportType == ReportType.ThreeBand)
            {
                report = ExtractClassReport(csvParser);
            }
            else
            {
                report = ExtractDepthReport(csvParser, retrievalRequest.IsZeroNull, retrievalRequest.IsChipReport);
            }

            if (report == null)
            {
                return null;
            }

            report.ReportType = retrievalRequest.ReportType;
            return report;
        }

        /// <summary>
        /// Class data gives intervals from fromdepth/todepth pairs; every other type gives one
        /// point per depth value. Both helpers return null when their columns are absent.
        /// </summary>
        public List<SpecificIntervalModel> IntervalsForData(string data, ReportType reportType)
        {
            var csvParser = new CsvParser(data);
            return reportType == ReportType.Class ? ExtractDualIntervals(csvParser) : ExtractSingleIntervals(csvParser);
        }

        /// <summary>
        /// Returns null unless a fromdepth column, a todepth column and a class column are all
        /// found. Each class value gets a series holding the value 100 at the start and end of
        /// every contiguous run of rows with that value.
        /// </summary>
        private DefaultDepthReport ExtractClassReport(CsvParser csvParser)
        {
            var fromDepthColumnIndex = -1;
            var toDepthColumnIndex = -1;
            var classDepthColumnIndex = -1;
            var colourColumnIdx = -1;
            var report = new DefaultDepthReport();
            var seriesLookup = new Dictionary<string, DepthSeries>();
            // Created up front so gaps can be recorded during the row pass, but it is added to the
            // report only if it received points.
            var gapSeries = new DepthSeries(GapSeriesName, true, DepthSeries.DefaultNullSeriesValueIndicator);

            // Header matching is case-insensitive. The first column that is not skipped and is not
            // fromdepth or todepth becomes the class column.
            for (var i = 0; i < csvParser.NumberOfColumns; i++)
            {
                var columnHeader = csvParser.HeaderForColumn(i);

                if (columnHeader == null)
                {
                    continue;
                }

                var lowerHeader = columnHeader.ToLowerInvariant();

                // A "depth" column is skipped here, so a single-depth column never becomes the
                // class column. "date" is a substring match, so any header containing it is
                // skipped.
                if (lowerHeader == "borehole" || lowerHeader == "mask" || lowerHeader == "null" || lowerHeader.Contains("date") || lowerHeader == "depth")
                {
                    continue;
                }

                if (lowerHeader == "todepth")
                {
                    toDepthColumnIndex = i;
                }
                else if (lowerHeader == "fromdepth")
                {
                    fromDepthColumnIndex = i;
                }
                else if (classDepthColumnIndex == -1)
                {
                    classDepthColumnIndex = i;
                }

                // This check sits outside the else-if chain, so a colour column that comes before
                // every other eligible column is taken as the class column as well as the colour
                // column.
                if (lowerHeader == "colour" || lowerHeader == "color")
                {
                    colourColumnIdx = i;
                }
            }

            if (fromDepthColumnIndex == -1 || toDepthColumnIndex == -1 || classDepthColumnIndex == -1)
            {
                return null;
            }

            var rowDepths = new List<RowDepth>();

            // Row 0 is the header row. Rows missing either depth are dropped here and never reach
            // the series.
            for (var i = 1; i < csvParser.NumberOfRows; i++)
            {
                var fromDepth = csvParser.DoubleValueFor(fromDepthColumnIndex, i);
                var toDepth = csvParser.DoubleValueFor(toDepthColumnIndex, i);

                if (fromDepth == null || toDepth == null)
                {
                    continue;
                }

                // The row's from depth serves as its sort depth.
                rowDepths.Add(new RowDepth(i, fromDepth.Value, fromDepth, toDepth));
            }

            // When the parser reports the class column as numeric, classes are treated as
            // numbered: missing lower numbers are created, and the total is padded out after the
            // pass.
            var isIntegerColumn = csvParser.IsDoubleColumn(classDepthColumnIndex);
            // Rows are processed in increasing from-depth order, so runs and gaps are detected
            // down the hole. RowIndex still points at the original CSV row.
            var orderedRowDepths = rowDepths.OrderBy(x => x.Depth).ToArray();

            #region Determine if there are any gaps in the data

            // The gap threshold is half of what GetUniformInterval returns for the from depths.
            // For example, a result of 1.0 gives a threshold of 0.5, so a step from to-depth 10 to
            // the next from-depth 10.6 counts as a gap.
            var interval = StatisticalAnalysis.GetUniformInterval(rowDepths.Select(x => x.Depth)) * 0.5;

            #endregion

            // These hold the run still open and its latest to depth. The initial -1.0 is never
            // read, because nothing is added while lastSeries is null, and the gap branch needs an
            // open series.
            DepthSeries lastSeries = null;
            var lastTo = -1.0;

            foreach (var data in orderedRowDepths)
            {
                var rowIndex = data.RowIndex;
                var fromDepth = csvParser.DoubleValueFor(fromDepthColumnIndex, rowIndex) ?? -1;
                var toDepth = csvParser.DoubleValueFor(toDepthColumnIndex, rowIndex) ?? -1;

                // Series are keyed by the cell's raw text, while numeric values are named with a
                // "Class" prefix.
                var value = csvParser.ValueFor(classDepthColumnIndex, rowIndex);
                var doubleValue = csvParser.DoubleValueFor(classDepthColumnIndex, rowIndex);

                if (!seriesLookup.ContainsKey(value))
                {
                    // For a first-seen numeric value n, series Class1 to Class(n-1) are created if
                    // absent, so numbered classes appear in order even when empty. For example, if
                    // the first value is 3, Class1, Class2 and then Class3 are added.
                    if (doubleValue != null && isIntegerColumn)
                    {
                        for (var i = 1; i < (int)doubleValue.Value; i++)
                        {
                            var numberString = i.ToString();

                            if (seriesLookup.ContainsKey(numberString))
                            {
                                continue;
                            }

                            var newSeries = new DepthSeries("Class" + numberString, true, DepthSeries.DefaultNullSeriesValueIndicator);
                            seriesLookup.Add(numberString, newSeries);
                            report.AddSeries(newSeries);
                        }
                    }

                    var series = doubleValue == null
                        ? new DepthSeries(value, true, DepthSeries.DefaultNullSeriesValueIndicator)
                        : new DepthSeries("Class" + value, true, DepthSeries.DefaultNullSeriesValueIndicator);

                    // The colour comes from the row that first introduces the value; colours on
                    // later rows for the same value are ignored. Unparseable colours leave the
                    // series uncoloured here.
                    if (colourColumnIdx != -1)
                    {
                        var colourValue = csvParser.ValueFor(colourColumnIdx, rowIndex);
                        var colour = colourValue.HexToColour();

                        if (colour != null)
                        {
                            series.SetColour(colour, () => report.MineralColorResolver);
                        }
                    }

                    seriesLookup.Add(value, series);
                    report.AddSeries(series);
                }

                // A change of class closes the previous run at its last to depth and opens the new
                // one at this row's from depth. For example, with A on 0-1, A on 1-2 and B on 2-3,
                // A gets points at 0 and 2 and B gets points at 2 and 3 (the 3 from the final
                // close). A gap is recorded only when the same class continues across it; a class
                // change across a gap adds no gap points.
                var thisSeries = seriesLookup[value];

                if (thisSeries != lastSeries)
                {
                    lastSeries?.Add(lastTo, 100);

                    lastSeries = thisSeries;
                    thisSeries.Add(fromDepth, 100);
                }
                else if (thisSeries == lastSeries && HasGap(lastTo, fromDepth, interval))
                {
                    // start a new segment
                    thisSeries.Add(lastTo, 100);

                    // stick a gap in the report
                    gapSeries.Add(lastTo + 0.000001, 100);
                    // The 0.000001 offsets keep the gap's points just inside the run ends. With
                    // lastTo 10 and fromDepth 11, the gap series gets 10.000001 and 10.999999,
                    // while the class series closes at 10 and reopens at 11.
                    gapSeries.Add(fromDepth - 0.000001, 100);

                    // start the new segment now
                    thisSeries.Add(fromDepth, 100);
                }

                // Updated on every row, so a gap is measured against the immediately preceding
                // row.
                lastTo = toDepth;
            }

            // Closes the final run, since the loop closes runs only when a different class starts.
            lastSeries?.Add(lastTo, 100);

            // Numeric class sets are padded to 20 series, or to 100 if they already exceed 20. For
            // example, 5 series gain Class6 to Class20. A count of exactly 20, or 100 and above,
            // is left unchanged. The gap series is not yet in the lookup, so it does not affect
            // the count.
            if (isIntegerColumn)
            {
                var classIndex = seriesLookup.Count;

                if (seriesLookup.Count < 20)
                {
                    classIndex++;

                    for (; classIndex < 21; classIndex++)
                    {
                        var newSeries = new DepthSeries("Class" + classIndex, true, DepthSeries.DefaultNullSeriesValueIndicator);
                        seriesLookup.Add(classIndex.ToString(), newSeries);
                        report.AddSeries(newSeries);
                    }
                }
                else if (seriesLookup.Count > 20 && seriesLookup.Count < 100)
                {
                    // This branch is reached only for counts 21 to 99. For example, 35 series gain
                    // Class36 to Class100.
                    classIndex++;

                    for (; classIndex < 101; classIndex++)
                    {
                        var newSeries = new DepthSeries("Class" + classIndex, true, DepthSeries.DefaultNullSeriesValueIndicator);
                        seriesLookup.Add(classIndex.ToString(), newSeries);
                        report.AddSeries(newSeries);
                    }
                }
            }

            // The gap series is added last and in white, and only when at least one gap was found.
            if (gapSeries.ItemsGapsAsNaN.Any())
            {
                gapSeries.SetColour(
                    new HaveColour { R = 255, G = 255, B = 255 }, () => report.MineralColorResolver);
                seriesLookup.Add(GapSeriesName, gapSeries);
                report.AddSeries(gapSeries);
            }

            return report;
        }

        /// <summary>
        /// The comparison is strict, so a step exactly equal to gapSize is not a gap.
        /// </summary>
        private static bool HasGap(double previousToDepth, double fromDepth, double gapSize)
        {
            return fromDepth - previousToDepth > gapSize;
        }

        /// <summary>
        /// Header names must match "fromdepth" and "todepth" case-insensitively with no
        /// alternatives. Rows where either value is missing, or equals InvalidDepth, are left out.
        /// </summary>
        private static List<SpecificIntervalModel> ExtractDualIntervals(CsvParser csvParser)
        {
            var fromDepthColumnIndex = -1;
            var toDepthColumnIndex = -1;
            var intervals = new List<SpecificIntervalModel>();

            for (var i = 0; i < csvParser.NumberOfColumns; i++)
            {
                var columnHeader = csvParser.HeaderForColumn(i);

                if (columnHeader == null)
                {
                    continue;
                }

                var lowerHeader = columnHeader.ToLowerInvariant();

                if (lowerHeader == "todepth")
                {
                    toDepthColumnIndex = i;
                }
                else if (lowerHeader == "fromdepth")
                {
                    fromDepthColumnIndex = i;
                }
            }

            if (fromDepthColumnIndex == -1 || toDepthColumnIndex == -1)
            {
                return null;
            }

            for (var i = 1; i < csvParser.NumberOfRows; i++)
            {
                var fromDepth = csvParser.DoubleValueFor(fromDepthColumnIndex, i) ?? ServiceConstants.InvalidDepth;
                var toDepth = csvParser.DoubleValueFor(toDepthColumnIndex, i) ?? ServiceConstants.InvalidDepth;

                if (fromDepth != ServiceConstants.InvalidDepth && toDepth != ServiceConstants.InvalidDepth)
                {
                    intervals.Add(new SpecificIntervalModel { From = fromDepth, To = toDepth });
                }
            }

            return intervals;
        }

        /// <summary>
        /// The loop does not stop on a match, so if several columns are headed "depth" the last one
        /// is used. Each interval has To set to InvalidDepth.
        /// </summary>
        private static List<SpecificIntervalModel> ExtractSingleIntervals(CsvParser csvParser)
        {
            var fromDepthColumnIndex = -1;
            var intervals = new List<SpecificIntervalModel>();

            for (var i = 0; i < csvParser.NumberOfColumns; i++)
            {
                var columnHeader = csvParser.HeaderForColumn(i);

                if (columnHeader != null && columnHeader.ToLowerInvariant() == "depth")
                {
                    fromDepthColumnIndex = i;
                }
            }

            if (fromDepthColumnIndex == -1)
            {
                return null;
            }

            for (var i = 1; i < csvParser.NumberOfRows; i++)
            {
                var depth = csvParser.DoubleValueFor(fromDepthColumnIndex, i) ?? ServiceConstants.InvalidDepth;

                if (depth != ServiceConstants.InvalidDepth)
                {
                    intervals.Add(new SpecificIntervalModel { From = depth, To = ServiceConstants.InvalidDepth });
                }
            }

            return intervals;
        }

        /// <summary>
        /// Names are tried in array order, and the first name that matches any header wins, even if
        /// a later name matches a column further to the left.
        /// </summary>
        private static int? ReturnColumnIndex(CsvParser csv, string[] columnNames)
        {
            foreach (var columnName in columnNames)
            {
                var idx = ReturnColumnIndex(csv, columnName);

                if (idx != null)
                {
                    return idx;
                }
            }

            return null;
        }

        /// <summary>
        /// The loop ends when notFound becomes true, which happens on a case-insensitive match,
        /// leaving idx at that column. Scanning also stops at the first column whose header is
        /// null, so columns after such a header are never matched.
        /// </summary>
        private static int? ReturnColumnIndex(CsvParser csv, string columnName)
        {
            var idx = 0;
            var notFound = false;

            while (!notFound)
            {
                var header = csv.HeaderForColumn(idx);

                if (header == null)
                {
                    break;
                }

                if (header.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                {
                    notFound = true;
                }
                else
                {
                    idx++;
                }
            }

            if (!notFound)
            {
                return null;
            }

            return idx;
        }

        /// <summary>
        /// fromList will be modified in-place
        /// toList will be modified in-place
        /// </summary>
        /// <param name="fromList"></param>
        /// <param name="toList"></param>
        public static void SanitizeDepthsOptimal(List<double> fromList, List<double> toList)
        {
            // Intervals are paired with their input position, sorted by From and then To, and
            // normalised. Intervals sharing a From are spread across their combined span, adjacent
            // overlaps are split at the midpoint, and the results are written back in input order.
            // The FromTo objects are changed in place, so each later step sees the earlier
            // changes.
            if (fromList.Count != toList.Count)
            {
                throw new ArgumentException("fromList and toList must have the same number of elements.");
            }

            // Row records the zero-based input position before sorting, so the final write-back
            // can restore the caller's row order.
            var fromToList = fromList.Zip(toList, (from, to) => new FromTo { From = from, To = to })
                                     .Select((x, row) => new FromTo { From = x.From, To = x.To, Row = row })
                                     .OrderBy(x => x.From).ThenBy(x => x.To)
                                     .ToList();

            // Fix intervals where To < From and zero-length intervals
            foreach (var interval in fromToList)
            {
                if (interval.To < interval.From)
                {
                    var temp = interval.From;
                    interval.From = interval.To;
                    interval.To = temp;
                }

                // A zero-length interval is widened to 0.000001, so no interval is left empty.
                if (Math.Abs(interval.To - interval.From) < 0.000001)
                {
                    interval.To = interval.From + 0.000001;
                }
            }

            // Group by From depth rounded to micrometer precision
            var groupedByFrom = fromToList
                .GroupBy(x => Math.Round(x.From / 0.000001) * 0.000001)
                .OrderBy(g => g.Key)
                .ToList();

            var processedFromToList = new List<FromTo>();

            foreach (var group in groupedByFrom)
            {
                // Within a group the items are ordered by To, so the shortest interval takes the
                // first slot.
                var items = group.OrderBy(x => x.To).ToList();

                // If only one interval in group, no changes needed
                if (items.Count == 1)
                {
                    processedFromToList.Add(items[0]);
                    continue;
                }

                // Multiple intervals have same From depth, need to redistribute
                var groupFrom = items.Min(x => x.From);
                var groupTo = items.Max(x => x.To);
                // The span is divided into count+1 slots, but only count are assigned, so the last
                // slot stays empty. For example, three intervals from 5 with To values 6, 7 and 8
                // give a slot of 0.75 and become 5-5.75, 5.75-6.5 and 6.5-7.25.
                var totalSpan = (groupTo - groupFrom) / (items.Count + 1);

                // Assign intervals proportionally across the span
                for (int i = 0; i < items.Count; i++)
                {
                    var newFrom = groupFrom + (i * totalSpan);
                    var newTo = groupFrom + ((i + 1) * totalSpan);

                    items[i].From = newFrom;
                    items[i].To = newTo;
                    processedFromToList.Add(items[i]);
                }
            }

            // Fix overlaps: ensure To of interval[i] <= From of interval[i+1]
            for (int i = 1; i < processedFromToList.Count; i++)
            {
                var prev = processedFromToList[i - 1];
                var curr = processedFromToList[i];

                // Only neighbours in the processed order are compared. For example, 4-6 followed
                // by 5-7 becomes 4-5.5 and 5.5-7.
                if (curr.From < prev.To)
                {
                    // Overlap detected, fix by setting boundaries to midpoint
                    var midPoint = (curr.From + prev.To) / 2;
                    prev.To = midPoint;
                    curr.From = midPoint;
                }
            }

            // Finally, clear input lists and repopulate with sanitized values
            fromList.Clear();
            toList.Clear();

            // The sort by Row restores input order, so index k of each list again describes input
            // row k.
            foreach (var interval in processedFromToList.OrderBy(x => x.Row))
            {
                fromList.Add(interval.From);
                toList.Add(interval.To);
            }
        }

        /// <summary>
        /// Each later value equal to depths[i] is raised by count*0.000001. For example, [5,5,5]
        /// becomes [5, 5.000001, 5.000002]. The count resets after any unequal value, and the array
        /// is changed in place.
        /// </summary>
        private static void SlightAdjustDuplicateDepths(double[] depths)
        {
            for (var i = 0; i < depths.Length; i++)
            {
                var count = 0;

                for (var j = i + 1; j < depths.Length; j++)
                {
                    if (depths[i] == depths[j])
                    {
                        count++;
                        depths[j] += count * 0.000001;
                    }
                    else
                    {
                        count = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when there is neither a depth column nor a complete from/to pair. A from/to
        /// pair without a depth column goes to the chip path; any file with a depth column goes to
        /// the single-depth path, together with whatever from/to columns exist.
        /// </summary>
        private static DefaultDepthReport ExtractDepthReport(CsvParser csv, bool zeroIsNull,
            bool isChipReport)
        {
            // ReturnColumnIndex compares case-insensitively, so these lists match any casing of
            // the names.
            var depthColumnNames = new[] { "Depth", "depth" };
            var fromDepthColumnNames = new[]
            {
                "FromDepth", "From", "From Depth", "Start Depth", "StartDepth", "Start",
                "Begin"
            };
            var toDepthColumnNames = new[]
                { "ToDepth", "To", "To Depth", "End Depth", "EndDepth", "End", "Finish" };

            var depthColumnIndex = ReturnColumnIndex(csv, depthColumnNames);
            var fromDepthColumnIndex = ReturnColumnIndex(csv, fromDepthColumnNames);
            var toDepthColumnIndex = ReturnColumnIndex(csv, toDepthColumnNames);

            if (depthColumnIndex == null &&
                (fromDepthColumnIndex == null || toDepthColumnIndex == null))
            {
                return null;
            }

            if (depthColumnIndex == null && fromDepthColumnIndex != null && toDepthColumnIndex != null)
            {
                return ChipReportExtractDepthReport(csv, zeroIsNull, fromDepthColumnIndex.Value,
                    toDepthColumnIndex.Value);
            }

            return SingleDepthExtractDepthReport(csv, zeroIsNull, isChipReport, depthColumnIndex,
                fromDepthColumnIndex,
                toDepthColumnIndex);
        }

        /// <summary>
        /// Each value is plotted at the midpoint of its sanitised from/to interval and also added
        /// as a chip row carrying both bounds. If only one report receives series, that report is
        /// returned.
        /// </summary>
        private static DefaultDepthReport ChipReportExtractDepthReport(CsvParser csv, bool zeroIsNull,
            int fromDepthColumnIndex, int toDepthColumnIndex)
        {
            var report = new DefaultDepthReport();
            var percentageReport = new DefaultDepthReport();

            var fromDepthValues = csv.DoubleValuesForColumn(fromDepthColumnIndex).ToList();
            var toDepthValues = csv.DoubleValuesForColumn(toDepthColumnIndex).ToList();

            // This compares the numbers of values DoubleValuesForColumn returns for the two
            // columns, and throws before any sanitising.
            if (fromDepthValues.Count != toDepthValues.Count)
            {
                throw new Exception("The number of rows with data for from and to depths do not match.");
            }

            // sanitizing from and to depths now 

            var fromToDepthTuple = GetFromToDepthValuesWithoutDuplicates(fromDepthValues, toDepthValues);
            fromDepthValues = fromToDepthTuple.Item1;
            toDepthValues = fromToDepthTuple.Item2;

            var orderedRowFromToDepths = GetFromToOrderedRowDepths(fromDepthValues, toDepthValues);

            // Only columns to the right of the to-depth column become series. The skip list drops
            // bookkeeping columns, and the "from" and "to" prefix checks also catch headers such
            // as "total".
            for (var i = toDepthColumnIndex + 1; i < csv.NumberOfColumns; i++)
            {
                var outputReport = report;
                var columnHeader = csv.HeaderForColumn(i);

                if (columnHeader == null
                    || columnHeader.ToLower() == "mask"
                    || columnHeader.ToLower() == "null"
                    || columnHeader.ToLower().StartsWith("from")
                    || columnHeader.ToLower().StartsWith("to")
                    || columnHeader.ToLower().Contains("date")

                    || columnHeader.ToLower() == "compartment"
                    || columnHeader.ToLower() == "box"
                    || columnHeader.ToLower() == "sample"

                    || columnHeader.ToLower() == "fromdepth"
                    || columnHeader.ToLower() == "todepth"
                    || columnHeader.ToLower() == "borehole"
                )
                {
                    continue;
                }

                // The suffix test ignores case, but Replace removes only the exact lower-case "
                // perc". Such columns go to the separate percentage report.
                if (columnHeader.ToLower().EndsWith(" perc"))
                {
                    columnHeader = columnHeader.Replace(" perc", "");
                    outputReport = percentageReport;
                }

                // A negative column minimum that occurs more than once is taken as this column's
                // missing-value marker. For example, [-999, 2, -999, 4] gives -999. Otherwise the
                // default null indicator is used. Min throws on an empty array.
                var values = csv.DoubleValuesForColumn(i);
                var missingValuePlaceholder = values.Min();
                if (missingValuePlaceholder < 0
                    && values.Count(x => x == missingValuePlaceholder) > 1)
                {
                    // zeroIsNull is the method's parameter, so once cleared here it stays false
                    // for every later column too.
                    zeroIsNull = false;
                }
                else
                {
                    missingValuePlaceholder = DepthSeries.DefaultNullSeriesValueIndicator;
                }

                var seriesBuilder =
                    new DefaultSeriesBuilder(columnHeader, zeroIsNull, missingValuePlaceholder);

                // When every value counts as missing, no rows are added, but an empty series is
                // still built and added.
                if (values.Where(x => (zeroIsNull && x == 0) ||
                                      (!zeroIsNull && x == missingValuePlaceholder)).Count() !=
                    values.Count())
                {
                    foreach (var rowIdxAndDepthData in orderedRowFromToDepths)
                    {
                        var rowIdx = rowIdxAndDepthData.RowIndex;
                        // RowIndex starts at 1 in GetFromToOrderedRowDepths, so rowIdx - 1 is the
                        // value's position in the column.
                        var value = values[rowIdx - 1];

                        if (double.IsNaN(value))
                        {
                            continue;
                        }

                        // For example, an interval from 10 to 12 is plotted at 11.
                        var depth = (rowIdxAndDepthData.FromDepth + rowIdxAndDepthData.ToDepth) / 2;
                        seriesBuilder.AddRow(depth, value);
                        seriesBuilder.AddChipRow(depth, value, rowIdxAndDepthData.FromDepth,
                            rowIdxAndDepthData.ToDepth);
                    }
                }

                outputReport.AddSeries(seriesBuilder.Build());
            }

            // Whenever any " perc" column exists, only the percentage report is returned, and the
            // other columns' series are discarded.
            if (percentageReport.Series.Any())
            {
                return SetReportColour(percentageReport);
            }

            return SetReportColour(report);
        }

        /// <summary>
        /// Data columns start after the rightmost of the depth, from and to columns. Columns with
        /// more than one value, or any column in a chip report, go through a series builder. A
        /// single-value column is instead expanded into synthetic points.
        /// </summary>
        private static DefaultDepthReport SingleDepthExtractDepthReport(CsvParser csv, bool zeroIsNull,
            bool isChipReport, int? depthColumnIdx, int? fromDepthColumnIdx, int? toDepthColumnIdx)
        {
            var report = new DefaultDepthReport();
            var percentageReport = new DefaultDepthReport();

            // sometimes there's a mix of depth, from, to columns. 
            // in this case, we extract "depth" but we set "isChipReport" true to add "from and to" 
            // indices.
            var baseColumnIdx = 0;
            double[] depthValues = null;
            var rowColumnIdx = 0;
            var fromDepthValues = new List<double>();
            var toDepthValues = new List<double>();

            if (depthColumnIdx != null)
            {
                baseColumnIdx = depthColumnIdx.Value;
                depthValues = csv.DoubleValuesForColumn(baseColumnIdx);
            }

            if (fromDepthColumnIdx != null)
            {
                rowColumnIdx = fromDepthColumnIdx.Value;
                fromDepthValues = csv.DoubleValuesForColumn(rowColumnIdx).ToList();
                // may have a "base" depth column
                if (baseColumnIdx < rowColumnIdx)
                {
                    baseColumnIdx = rowColumnIdx;
                }
            }

            if (toDepthColumnIdx != null)
            {
                rowColumnIdx = toDepthColumnIdx.Value;
                toDepthValues = csv.DoubleValuesForColumn(rowColumnIdx).ToList();
                // may have a "base" depth columm
                if (baseColumnIdx < rowColumnIdx)
                {
                    baseColumnIdx = rowColumnIdx;
                }
            }

            if (depthValues == null && fromDepthValues == null && toDepthValues == null)
            {
                return null;
            }

            // sanitizing depthValues now 

            depthValues = GetDepthValuesWithoutDuplicates(depthValues, fromDepthValues, toDepthValues);

            // ExtractDepthReport routes files without a depth column elsewhere, so depthValues is
            // set here. Rows are sorted by depth but keep their original row numbers for value
            // lookup.
            var orderedRowDepths = GetOrderedRowDepths(depthValues, fromDepthValues, toDepthValues);

            // Collects the differences between consecutive sorted depths, later used to set each
            // builder's depth step.
            var depthDifferenceFrequency = GetDepthDifferenceFrequency(orderedRowDepths,
                fromDepthValues, toDepthValues, isChipReport);

            // Add columns for mine units, borehole depths, etc

            for (var i = baseColumnIdx + 1; i < csv.NumberOfColumns; i++)
            {
                // The skip list below applies the compartment, box, sample, fromdepth, todepth and
                // borehole names only when isChipReport is true at the time the column is reached.
                var outputReport = report;
                var columnHeader = csv.HeaderForColumn(i);

                if (columnHeader == null
                    || columnHeader.ToLower() == "mask"
                    || columnHeader.ToLower() == "null"
                    || columnHeader.ToLower().StartsWith("from")
                    || columnHeader.ToLower().StartsWith("to")
                    || columnHeader.ToLower().Contains("date")
                    || isChipReport && columnHeader.ToLower() == "compartment"
                    || isChipReport && columnHeader.ToLower() == "box"
                    || isChipReport && columnHeader.ToLower() == "sample"

                    || isChipReport && columnHeader.ToLower() == "fromdepth"
                    || isChipReport && columnHeader.ToLower() == "todepth"
                    || isChipReport && columnHeader.ToLower() == "borehole"
                )
                {
                    continue;
                }

                if (columnHeader.ToLower().EndsWith(" perc"))
                {
                    columnHeader = columnHeader.Replace(" perc", "");
                    outputReport = percentageReport;
                }

                var values = csv.DoubleValuesForColumn(i);
                var missingValuePlaceholder = values.Min();

                if (missingValuePlaceholder < 0
                    && values.Count(x => x == missingValuePlaceholder) > 1)
                {
                    zeroIsNull = false;
                }
                else
                {
                    missingValuePlaceholder = DepthSeries.DefaultNullSeriesValueIndicator;
                }

                // The non-short-circuit | evaluates both sides; the result is the same as || here.
                if (values.Length > 1 | isChipReport)
                {
                    ISeriesBuilder seriesBuilder;

                    // Columns with more than 30 values use the builder that includes missing
                    // depths. Shorter columns use a sparse builder bounded by the minimum and
                    // maximum depth, with the start clamped to 0. For example, depths from -2 to
                    // 15 give a range of 0 to 15.
                    if (values.Length > 30)
                    {
                        seriesBuilder = new IncludeMissingDepthSeriesBuilder(columnHeader,
                            zeroIsNull, missingValuePlaceholder);
                    }
                    else
                    {
                        var start = orderedRowDepths.Min(x => x.Depth);

                        if (start < 0)
                        {
                            start = 0;
                        }

                        var end = orderedRowDepths.Max(x => x.Depth);
                        seriesBuilder = new SparseDataDepthSeriesBuilder(columnHeader, zeroIsNull,
                            start, end, missingValuePlaceholder);
                    }

                    if (values.Where(x => (zeroIsNull && x == 0) ||
                                          (!zeroIsNull && x == missingValuePlaceholder)).Count() !=
                        values.Count())
                    {
                        // Every builder in this branch receives the step that
                        // CalculateDepthInterval(0.67) derives from the collected depth
                        // differences.
                        seriesBuilder.OverrideDepthDifference(
                            depthDifferenceFrequency.CalculateDepthInterval(0.67));

                        // isChipReport is a parameter, so once any row carries both bounds it
                        // stays true for all later columns, including their skip-list checks.
                        isChipReport = isChipReport || orderedRowDepths.Any(x =>
                            x.FromDepth != null && x.ToDepth != null);

                        foreach (var rowIdxAndDepthData in orderedRowDepths)
                        {
                            var rowIdx = rowIdxAndDepthData.RowIndex;
                            var depth = rowIdxAndDepthData.Depth;
                            // values is in file row order, so RowIndex - 1 finds the value even
                            // though rows are visited in depth order.
                            var value = values[rowIdx - 1];
                            seriesBuilder.AddRow(depth, value);

                            if (isChipReport)
                            {
                                seriesBuilder.AddChipRow(depth, value,
                                    rowIdxAndDepthData.FromDepth,
                                    rowIdxAndDepthData.ToDepth);
                            }
                        }
                    }

                    outputReport.AddSeries(seriesBuilder.Build());
                    continue;
                }

                // This path is taken for single-value columns outside chip reports.
                var sparseDefaultBuilder = new IncludeMissingDepthSeriesBuilder(columnHeader,
                    zeroIsNull, DepthSeries.DefaultNullSeriesValueIndicator);

                var fromDepthValuesArray = fromDepthValues.ToArray();
                var toDepthValuesArray = toDepthValues.ToArray();

                // Build and AddSeries run inside this row loop, so one series is added for each
                // data row.
                for (var j = 1; j < csv.NumberOfRows; j++)
                {
                    double depth = 0;
                    var value = values[j - 1];

                    if (!double.IsNaN(value))
                    {
                        // With from depths present, eight points are laid across the row's
                        // interval. For example, 10 to 18 gives points at 10, 11, and so on up to
                        // 17.
                        if (fromDepthValuesArray.Length != 0)
                        {
                            depth = depthValues[j - 1];
                            var depthBegin = fromDepthValuesArray[j - 1];

                            while (depthBegin < toDepthValuesArray[j - 1])
                            {
                                sparseDefaultBuilder.AddRow(depthBegin, value);
                                depthBegin += (toDepthValuesArray[j - 1] - fromDepthValuesArray[j - 1]) / 8;
                            }
                        }
                        else
                        {
                            depth = depthValues[j - 1];
                            sparseDefaultBuilder.AddRow(depth, value);

                            // Without from depths, the value is placed at its depth and also
                            // filled in eighths from 0. For example, depth 16 adds 16 and then 0,
                            // 2, 4, up to 14. A depth of 0 or less adds only the depth itself.
                            for (var val = 0.0; val < depth; val += depth / 8)
                            {
                                sparseDefaultBuilder.AddRow(val, value);
                            }
                        }
                    }

                    outputReport.AddSeries(sparseDefaultBuilder.Build());
                }
            }

            if (percentageReport.Series.Any())
            {
                return SetReportColour(percentageReport);
            }

            return SetReportColour(report);
        }

        /// <summary>
        /// for sparse data determining the depth gradations(depth difference between rows)
        /// imagine a chip report where from and to depth are stored for each max value(depth difference = 0)
        /// imagine a core report where depth is recorded and there may be depth difference between rows
        /// this should lead to backfilling of data required for both cases.
        /// </summary>
        private class RowDepth
        {
            public RowDepth(int rowIndex, double depth, double? fromDepth, double? toDepth)
            {
                RowIndex = rowIndex;
                Depth = depth;
                FromDepth = fromDepth;
                ToDepth = toDepth;
            }

            public int RowIndex { get; }
            public double Depth { get; }
            /// <summary>
            /// This is null when the from-depth list length differs from the depth count in
            /// GetOrderedRowDepths. In the class path it equals Depth.
            /// </summary>
            public double? FromDepth { get; }
            public double? ToDepth { get; }
        }

        /// <summary>
        /// Holds a 1-based CSV data-row number with that row's sanitised interval bounds, for the
        /// chip path.
        /// </summary>
        private class FromToDepth
        {
            public FromToDepth(int rowIndex, double fromDepth, double toDepth)
            {
                RowIndex = rowIndex;
                FromDepth = fromDepth;
                ToDepth = toDepth;
            }

            public int RowIndex { get; }
            public double FromDepth { get; }
            public double ToDepth { get; }
        }

        /// <summary>
        /// Mutable working record for SanitizeDepthsOptimal. Row is the zero-based input position
        /// used to restore order at the end.
        /// </summary>
        private class FromTo
        {
            public int Row { get; set; }
            public double From { get; set; }
            public double To { get; set; }
        }

        #region returns StoreCommonDepthDifferencesAndTheirCounts

        /// <summary>
        /// For sorted depths 1, 2 and 4, the differences added are 1 and 2.
        /// </summary>
        private static StoreCommonDepthDifferencesAndTheirCounts GetDepthDifferenceFrequency(
            List<RowDepth> orderedRowDepths, List<double> fromDepthValues, List<double> toDepthValues, bool isChipReport)
        {
            var depthDifferenceFrequency = new StoreCommonDepthDifferencesAndTheirCounts();

            for (var i = 1; orderedRowDepths.Count > i; i++)
            {
                depthDifferenceFrequency.AddDepthDifference(orderedRowDepths[i].Depth -
                                                            orderedRowDepths[i - 1].Depth);
            }

            // With a single row there is no difference to measure, so the first from depth and the
            // first to depth themselves are added as entries.
            if (isChipReport && orderedRowDepths.Count == 1) // Only 1 depth value in the csv
            {
                depthDifferenceFrequency.AddDepthDifference(fromDepthValues.First());
                depthDifferenceFrequency.AddDepthDifference(toDepthValues.First());
            }

            return depthDifferenceFrequency;
        }

        #endregion

        #region returns List<RowDepth>

        /// <summary>
        /// Rows are numbered from 1 in input order. From and to bounds are attached only when their
        /// list is as long as the depth array; otherwise they are null.
        /// </summary>
        private static List<RowDepth> GetOrderedRowDepths(double[] depthValues, List<double> fromDepthValues, List<double> toDepthValues)
        {
            var rowDepths = new List<RowDepth>();
            var isFromDepthsReliable = fromDepthValues.Count == depthValues.Count();
            var isToDepthsReliable = toDepthValues.Count == depthValues.Count();

            for (var i = 1; depthValues.Length >= i; i++)
            {
                double? fromDepth = null;
                double? toDepth = null;

                if (isFromDepthsReliable)
                {
                    fromDepth = fromDepthValues[i - 1];
                }

                if (isToDepthsReliable)
                {
                    toDepth = toDepthValues[i - 1];
                }

                rowDepths.Add(new RowDepth(i, depthValues[i - 1], fromDepth, toDepth));
            }

            // OrderBy is a stable sort, so rows with equal depths keep their file order.
            return rowDepths.OrderBy(x => x.Depth).ToList();
        }

        #endregion

        #region returns double

        /// <summary>
        /// When the from and to lists are non-empty and of equal length, they are sanitised in
        /// place and the depths are left as they are; otherwise duplicate depths are nudged apart
        /// in place. If the depths are then empty or still duplicated, they are replaced by
        /// interval midpoints. For example, duplicated depths [5,5] with intervals 4-6 and 5-7 are
        /// sanitised to 4-5.5 and 5.5-7, giving midpoints 4.75 and 6.25.
        /// </summary>
        private static double[] GetDepthValuesWithoutDuplicates(double[] depthValues, List<double> fromDepthValues, List<double> toDepthValues)
        {
            if (toDepthValues.Count == fromDepthValues.Count && fromDepthValues.Count > 0)
            {
                // sanitize duplicates
                SanitizeDepthsOptimal(fromDepthValues, toDepthValues);
            }
            else
            {
                // sanitize duplicates
                // add a slight delta to ensure that same depth values are differentiated
                SlightAdjustDuplicateDepths(depthValues);
            }

            var depthValuesHashSet = new HashSet<double>();

            foreach (var depthValue in depthValues)
            {
                depthValuesHashSet.Add(depthValue);
            }

            var gotDuplicates = depthValuesHashSet.Count != depthValues.Length;

            // The midpoints are taken from the lists as sanitised above, since sanitising changed
            // them in place.
            if (depthValues.Length == 0 || gotDuplicates)
            {
                var fromArray = fromDepthValues.ToArray();
                var toArray = toDepthValues.ToArray();

                if (fromArray.Length != toArray.Length)
                {
                    throw new Exception("The number of rows with data for from and to depths do not match.");
                }

                var midway = new List<double>();

                for (var i = 0; i < fromArray.Length; i++)
                {
                    midway.Add(fromArray[i] + ((toArray[i] - fromArray[i]) / 2));
                }

                depthValues = midway.ToArray();
                depthValuesHashSet.Clear();

                foreach (var depthValue in depthValues)
                {
                    depthValuesHashSet.Add(depthValue);
                }

                gotDuplicates = depthValuesHashSet.Count != depthValues.Length;

                // Even the midpoints failed to separate the rows, so the data cannot be ordered by
                // depth, and the method throws.
                if (gotDuplicates)
                {
                    throw new Exception("Some rows contain the same depth value.");
                }
            }

            return depthValues;
        }

        /// <summary>
        /// Returns the same list instances it was given, sanitised in place only when both are
        /// non-empty and of equal length.
        /// </summary>
        private static Tuple<List<double>, List<double>> GetFromToDepthValuesWithoutDuplicates(List<double> fromDepthValues, List<double> toDepthValues)
        {
            if (toDepthValues.Count == fromDepthValues.Count && fromDepthValues.Count > 0)
            {
                // sanitize duplicates
                SanitizeDepthsOptimal(fromDepthValues, toDepthValues);
            }

            return new Tuple<List<double>, List<double>>(fromDepthValues, toDepthValues);
        }

        #endregion

        #region returns fromto

        /// <summary>
        /// Rows are numbered from 1 to match the column values' positions plus one, and sorted by
        /// from depth.
        /// </summary>
        private static List<FromToDepth> GetFromToOrderedRowDepths(List<double> fromDepthValues, List<double> toDepthValues)
        {
            var rowFromToDepths = new List<FromToDepth>();

            for (var i = 1; fromDepthValues.Count >= i; i++)
            {
                rowFromToDepths.Add(new FromToDepth(i, fromDepthValues[i - 1], toDepthValues[i - 1]));
            }

            // The sanitiser keeps these values in the file's row order, so the row indices here
            // match the file's rows.
            return rowFromToDepths.OrderBy(x => x.FromDepth).ToList();
        }

        #endregion

        /// <summary>
        /// Requests one colour per series from the rainbow spectrum and assigns them in series
        /// order, replacing any colour a series already had.
        /// </summary>
        private static DefaultDepthReport SetReportColour(DefaultDepthReport report)
        {
            var colours = IXTADOR.Shared.Services.General.Colour.ColourRanges
                .ColoursFromRange<SimpleColour>(report.Series.Count(),
                    IXTADOR.Shared.Services.General.Colour.ColourRanges.RainbowColourSpectrum)
                .ToArray();

            var index = 0;

            foreach (var series in report.Series)
            {
                series.SetColour(colours[index], () => report.MineralColorResolver);
                index++;
            }

            return report;
        }
    }
}
