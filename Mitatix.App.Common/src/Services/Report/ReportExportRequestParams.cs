/*
 * Bundles the inputs for a report export: borehole id, sensor, name, file key, interval name,
 * legend colours and a formatter pipeline. The constructor fills in defaults so a new instance has
 * no null interval name, legend list or pipeline. Every property stays settable, so callers can
 * replace any of these defaults afterwards.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Colour;
using Mitatix.App.Common.Services.Report.ReportFormatters;

namespace Mitatix.App.Common.Services.Report
{
    public class ReportExportRequestParams
    {
        public ReportExportRequestParams(string boreholeId, Sensor sensor, string name, IFileKey fileKey)
        {
            BoreholeId = boreholeId;
            Sensor = sensor;
            Name = name;
            FileKey = fileKey;

            // Each request gets its own pipeline, with the line-ending normalizer registered
            // before the null-to-empty-string formatter.
            ReportFormatterPipeLine formatterPipeline = new ReportFormatterPipeLine();
            formatterPipeline.RegisterFormatter(new LineEndingNormalizerFormatter(null));
            formatterPipeline.RegisterFormatter(new NullToEmptyStringReportFormatter(true));
            FormatterPipeLine = formatterPipeline;

            // Starts empty rather than null, so callers can add legend colours without a null
            // check.
            LegendItems = new List<IMineralColour>();
            IntervalName = "";
        }

        public string BoreholeId { get; set; }
        public Sensor Sensor { get; set; }
        public string Name { get; set; }
        public string IntervalName { get; set; }
        public IFileKey FileKey { get; set; }
        public List<IMineralColour> LegendItems { get; set; }
        public ReportFormatterPipeLine FormatterPipeLine { get; set; }
    }
}
