using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects
{
    /// <summary>
    /// A project's annotation group (its schema of definitions). A group is a lithology, a
    /// boundary report or, when neither, borehole zones. A group with a SchemaGroupId uses the
    /// definitions of that other group.
    /// </summary>
    public class AnnotationGroupDefinition
    {
        public string _id { get; set; }

        public string ProjectId { get; set; }

        public string Name { get; set; }

        public AnnotationTypeEnum AnnotationType { get; set; }

        public List<AnnotationDefinition> AnnotationDefinitions { get; set; } = new List<AnnotationDefinition>();

        public string SchemaGroupId { get; set; }

        [JsonIgnore]
        public bool HasReferenceSchema => !string.IsNullOrWhiteSpace(SchemaGroupId);

        public bool SortAlphabetically { get; set; }

        public bool IsLithologyGroup { get; set; }

        public bool IsReportGroup { get; set; }

        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DateModified { get; set; }

        public bool IsLithology() => IsLithologyGroup;

        public bool IsReport() => IsReportGroup;

        public bool IsBoreholeZones() => !IsLithologyGroup && !IsReportGroup;

        public void SetAsLithology()
        {
            IsLithologyGroup = true;
            IsReportGroup = false;
        }

        public void SetAsReport()
        {
            IsLithologyGroup = false;
            IsReportGroup = true;
        }

        public void SetAsBoreholeZones()
        {
            IsLithologyGroup = false;
            IsReportGroup = false;
        }

        /// <summary>
        /// The boundary type as the program names it: "Lithology", "Boundary Report" or
        /// "Borehole Zones".
        /// </summary>
        public string ReportTypeDescription()
        {
            if (IsLithology())
            {
                return "Lithology";
            }

            return IsReport() ? "Boundary Report" : "Borehole Zones";
        }
    }
}
