/*
 * Describes an event record with an id, name, entity, a FileGroup payload and its date-time held
 * as a double.
 */
using IXTADOR.Shared.Services.Files.DataTransferObjects;

namespace IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject
{
    public interface IEvent
    {
        string _id { get; set; }
        string EventName { get; set; }
        string Entity { get; set; }
        FileGroup EventData { get; set; }
        double EventDateTime { get; set; }
    }
}
