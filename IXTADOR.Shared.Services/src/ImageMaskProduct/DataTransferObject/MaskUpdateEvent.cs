/*
 * One mask-update event read from the event store; the reader overwrites Metadata with values
 * parsed from the ImageProduct path after the request returns.
 */
using IXTADOR.Shared.Services.Files.DataTransferObjects;

namespace IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject
{
    public class MaskUpdateEvent : IEvent
    {
        public string _id { get; set; }
        public string EventName { get; set; }
        public string Entity { get; set; }
        public string ImageProduct { get; set; }
        public FileGroup EventData { get; set; }
        public ImageMaskProductMetaData Metadata { get; set; }
        public double EventDateTime { get; set; }
        public bool BoxMaskQAQC { get; set; }
        public string ProductUpdatedMPU { get; set; }
    }
}
