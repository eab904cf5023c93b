/*
 * Describes a single file in a file group: its type, sensor, owner, QA/QC flag, note, interval,
 * extension and modification time, plus a nested block of legacy fields. It is shaped for
 * Newtonsoft JSON, and FileGroup holds a list of these.
 */
using System;
using IXTADOR.Shared.Services.DataTransferObjects;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Files.DataTransferObjects
{
    public class File:IMetaDataTransferContext
    {
        public String FileId { get; set; }
        public int FileTypeId { get; set; }
        public Boolean IsImage { get; set; }
        public int SensorId { get; set; }
        public String SensorTitle { get; set; }
        public FileLegacyData LegacyData { get; set; }
        public double DateModified { get; set; }
        /// <summary>
        /// Computed on every read from the stored DateModified number by the project's
        /// UnixDateTimeConverter; JsonIgnore keeps this derived value out of the JSON, so only
        /// DateModified is serialized.
        /// </summary>
        [JsonIgnore]
        public DateTime DateModifiedDateTime => UnixDateTimeConverter.DateFromValue(DateModified);
        public string OwnerName { get; set; }
        public String fileTypeDisplayName { get; set; }
        public Boolean PassQAQC { get; set; }
        public String XmlNote { get; set; }
        public double? interval { get; set; }
        public String Extension { get; set; }
        public Boolean IsBoreholeLevelSOM { get; set; }

        public Boolean isChipReport { get; set; }

        /// <summary>
        /// Separate set of fields, several overlapping the outer ones under different casing and
        /// types, for example FileID here is an int while the outer FileId is a string; nothing
        /// here keeps the two sets in step.
        /// </summary>
        public class FileLegacyData
        {
            public int FileID { get; set; }
            public int FileTypeID { get; set; }
            public bool IsImage { get; set; }
            public string OwnerName { get; set; }
            public bool PassQAQC { get; set; }
            public int SensorID { get; set; }
            public string SensorTitle { get; set; }
            public string XMLNote { get; set; }
            public int LegacyUserID { get; set; }
            public long FileGroupID { get; set; }
            public string FilesubPath { get; set; }
            public double? FileSizeKB { get; set; }
            public long? BHRepID { get; set; }
            public DateTime FileDate { get; set; }
            public double? Interval { get; set; }
        }
        public MetaDataTransferContext MetaDataTransferContext { get; set; }
    }
}
