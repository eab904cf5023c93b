/*
 * Summary of the products of one file type and sensor in a borehole, as returned by
 * ProductAggregationForBorehole. It holds a product count, the first and last product dates as
 * longs and as ISO strings, a report flag and the file type's alias details.
 */
using System;
using IXTADOR.Shared.Services.DataTransferObjects;

namespace IXTADOR.Shared.Services.Files.DataTransferObjects
{
    public class ProductAggregation : IMetaDataTransferContext
    {
        public String ProjectId { get; set; }
        public String BoreholeId { get; set; }
        public int FileTypeId { get; set; }
        public string fileTypeDisplayName { get; set; }
        public int SensorId { get; set; }
        public int ProductCount { get; set; }
        /// <summary>
        /// Each date is carried both as a long and as an ISO string; nothing here converts between
        /// them.
        /// </summary>
        public long FirstProductDate { get; set; }
        public long LastProductDate { get; set; }
        public bool IsReport { get; set; }
        public string OldestISODate { get; set; }
        public string LatestISODate { get; set; }

        public string AliasName { get; set; }
        public string Description { get; set; }
        public string InfoURL { get; set; }
        public bool AdvancedUser { get; set; }
        public FileGroupEventSource EventOriginatedFrom { get; set; }
        public MetaDataTransferContext MetaDataTransferContext { get; set; }
    }
}
