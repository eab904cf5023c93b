/*
 * Base import context for constructed reports, which takes its project id from the external report
 * collection. Subclasses supply the report text and the ReportConstruction that describes it. The
 * protected helper turns boundaries into CSV text with one row per boundary, giving depths,
 * lithology title and hex colour.
 */
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ReportManagement.Imports;
using System.Collections.Generic;
using System.Globalization;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction
{
    public abstract class ConstructedReportContext : ImportReportContext
    {
        public override string ProjectId => ExternalReportCollection.ProjectId;

        protected ConstructedReportContext()
        {
        }

        public abstract string GetReportData();

        public abstract ReportConstruction GetReportConstruction();

        protected static string GetReportData(IEnumerable<BoundaryDisplay> boundaries)
        {
            var csvModels = new List<BoundaryCsvModel>();

            foreach (var boundary in boundaries)
            {
                // Depths use the invariant culture, so 12.5 is written as 12.5 and never as 12,5
                // on locales with a decimal comma.
                csvModels.Add(new BoundaryCsvModel()
                {
                    FromDepth = boundary.From.ToString(CultureInfo.InvariantCulture),
                    ToDepth = boundary.To.ToString(CultureInfo.InvariantCulture),
                    Lithology = boundary.Title,
                    Colour = boundary.BackgroundColour.ToHex()
                });
            }

            return CsvConverter.SerializeObjects(csvModels);
        }

        /// <summary>
        /// The order arguments 1 to 3 place ToDepth, Lithology and Colour in that sequence;
        /// FromDepth has none.
        /// </summary>
        private class BoundaryCsvModel
        {
            [CsvOption]
            public string FromDepth { get; set; }

            [CsvOption(order: 1)]
            public string ToDepth { get; set; }

            [CsvOption(order: 2)]
            public string Lithology { get; set; }

            [CsvOption(order: 3)]
            public string Colour { get; set; }
        }
    }
}
