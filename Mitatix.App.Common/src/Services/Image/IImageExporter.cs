/*
 * Exports an image product sub-section with a configured layer and returns a string result.
 */
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;

namespace Mitatix.App.Common.Services.Image
{
    public interface IImageExporter
    {
        string Export(ImageProductSubSection product, ConfiguredLayer layer);
    }
}
