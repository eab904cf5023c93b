/*
 * Checks whether an HD image exists for a product in a given box.
 */
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;

namespace Mitatix.App.Common.Services.Image
{
    public interface IHaveHdImage
    {
        bool HasHdImage(string productId, string boxId);
    }
}
