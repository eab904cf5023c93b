/*
 * Describes one report record as exchanged in JSON: its identifier, project, file type, display
 * name, report type, modification time, status strings keyed per borehole, construction and
 * description. Two members stay out of the JSON. IsPrivate is computed from FileTypeId, and Status
 * can only be set in code.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Report;
using Newtonsoft.Json;
using System;

namespace IXTADOR.Shared.Services.BoreholeMetadataService
{
    public class ExternalReportCollection
    {
        /// <summary>
        /// BoreholeStatus starts out empty rather than null, so callers can add entries without a
        /// null check.
        /// </summary>
        public ExternalReportCollection()
        {
            // Assign a new dictionary to BoreholeStatus by default
            this.BoreholeStatus = new Dictionary<string, string>();
        }

        public string _id { get; set; }

        public string ProjectId { get; set; }

        public string FileTypeId { get; set; }

        public string DisplayName { get; set; }

        public ReportType ReportType { get; set; }

        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DateModified { get; set; }

        /// <summary>
        /// True when FileTypeId is null, empty or whitespace only; for example, " " gives true.
        /// </summary>
        [JsonIgnore]
        public bool IsPrivate => string.IsNullOrWhiteSpace(FileTypeId);

        [JsonIgnore]
        public string Status { get; set; }

        public Dictionary<string, string> BoreholeStatus { get; set; }

        public ReportConstruction Construction { get; set; }

        public string Description { get; set; }

    }
}
