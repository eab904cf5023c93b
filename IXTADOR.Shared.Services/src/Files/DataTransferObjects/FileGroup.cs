/*
 * Record tying a list of File entries to a client, project, borehole and box, with sensor type,
 * camera, save time, a deletion flag and a nested legacy block. MicroservicesFileGroupReadModel
 * returns lists of these from its filegroup queries.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.DataTransferObjects;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Files.DataTransferObjects
{
    public class FileGroup:IMetaDataTransferContext
    {
        public String _id { get; set; }
        public String ClientId { get; set; }
        public String ProjectId { get; set; }
        public String BoreholeId { get; set; }
        public String BoxId { get; set; }
        public int SensorType { get; set; }
        public List< File> Files { get; set; }
        public int? FileGroupId { get; set; }
        /// <summary>
        /// Never null: a null FileGroupId becomes "-1", while 42 becomes "42"; JsonIgnore keeps
        /// this derived value out of serialized output.
        /// </summary>
        [JsonIgnore]
        public string FileGroupIdString => FileGroupId?.ToString() ?? "-1";
        public string DefaultFileUri { get; set; }
        public string XmlDescription { get; set; }
        public Boolean __deleted { get; set; }
        public FileGroupLegacyData LegacyData { get; set; }
        public long CameraId { get; set; }
        public long? SaveDate { get; set; }
        
        /// <summary>
        /// Its FileGroupID is a string, unlike the outer nullable int FileGroupId.
        /// </summary>
        public class FileGroupLegacyData
        {
            public String FileGroupID { get; set; }
            public long? CameraID { get; set; }
            public long? NetworkGroupID { get; set; }
            public String GroupFolderLocation { get; set; }
            public double? GroupSizeKB { get; set; }
            public long? FGBulkID { get; set; }
        }
        public FileGroupEventSource EventOriginatedFrom { get; set; }
        public MetaDataTransferContext MetaDataTransferContext { get; set; }
    }
}
