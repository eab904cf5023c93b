/*
 * Group of segmentation files for one box and borehole, recording file type, sensor and extension,
 * plus a list of segments. Each segment has a depth span, pixel size, orientation and rotation
 * details and a URL. Property names are camel-case, unlike those of FileGroup.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.DataTransferObjects;

namespace IXTADOR.Shared.Services.Files.DataTransferObjects
{
    public class SegmentationFileGroup : IMetaDataTransferContext
    {
        public String _id { get; set; }
        public String segmentationGroupId { get; set; }
        public String boreholeId { get; set; }
        public String boxId { get; set; }
        public String clientId { get; set; }
        /// <summary>
        /// Both dateModified and modifiedDate are held as doubles; nothing here links them.
        /// </summary>
        public double dateModified { get; set; }
        public String extension { get; set; }
        public int fileTypeId { get; set; }
        public String fileTypeTitle { get; set; }
        public double modifiedDate { get; set; }
        public String projectId { get; set; }
        public List<SegmentationFile> segmentationFiles { get; set; }
        public int sensorId { get; set; }
        public String sensorTitle { get; set; }
        

        public MetaDataTransferContext MetaDataTransferContext { get; set; }

        /// <summary>
        /// Nothing here checks that startDepth is below endDepth or that segmentNumber values are
        /// unique or ordered.
        /// </summary>
        public class SegmentationFile
        {
            public String segmentationId{ get; set; }
            public int segmentNumber{ get; set; }
            public double startDepth{ get; set; }
            public double endDepth{ get; set; }
            public double pixelSizeMM{ get; set; }
            public bool isTLBR{ get; set; }
            public int rotateAppliedInDegrees{ get; set; }
            public bool didRotate{ get; set; }
            public String url{ get; set; }
        }

    }
}
