/*
 * Display quality levels whose numbers do not follow quality order. High is 0, so it is also the
 * enum's default value.
 */
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;

namespace Mitatix.App.Common.Services.Image
{
    public enum DisplayQuality
    {
        None = -1,
        Low = 150,
        Medium = 400,
        High = 0,
        Hidden = -2
    }
}
