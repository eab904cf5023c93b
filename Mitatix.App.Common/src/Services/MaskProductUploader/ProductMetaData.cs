/*
 * Carries the identifiers of an uploaded mask product plus optional QA/QC values. The constructor
 * sets only the ids, and reason, qaqcStatus, complete and duration are left unset unless assigned;
 * unset ones are not sent as upload headers.
 */
using System.Net.Http;
using IXTADOR.Shared.Services.Files;

namespace Mitatix.App.Common.Services.MaskProductUploader
{
    public class ProductMetaData
    {
        public ProductMetaData(string boxId, IXTADOR.Shared.Services.Sensor sensorId, int productId)
        {
            this.boxId = boxId;
            this.sensorId = sensorId;
            this.productId = productId;
        }
        public string boxId { get; set; }
        public IXTADOR.Shared.Services.Sensor sensorId { get; set; }
        public int productId { get; set; }
        public string reason { get; set; }
        public bool? qaqcStatus { get; set; }
        public bool? complete { get; set; }
        public long? duration { get; set; }
    }
}
