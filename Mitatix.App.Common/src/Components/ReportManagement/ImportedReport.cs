using System;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Report;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ReportManagement
{
    public class ImportedReport : IPolymorphicJsonObject
    {
        public virtual string ObjectType { get; set; } = "ImportedReport";

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Derived from Id, so it is not serialized; two reports with the same Id map to one file.
        /// </summary>
        [JsonIgnore]
        public string Path => $"Mitatix/ImportedReports/{Id}";

        /// <summary>
        /// Defaults to construction time; deserialization overwrites it when the JSON holds a
        /// value.
        /// </summary>
        public DateTimeOffset DateCreated { get; set; } = DateTimeOffset.Now;

        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }

        public ReportType Type { get; set; }

        /// <summary>
        /// True once the report's data has been read again from its set-data file or from the
        /// report service, so that it can be read that way again.
        /// </summary>
        public bool Updatable { get; set; }
    }
}
