/*
 * Declares an asynchronous, cancellable override of one product, given a box id, a sensor, a
 * product id and an override object.
 */
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.ProductOverride
{
    public interface IProductOverride
    {
        Task OverrideProduct(string boxId, Sensor sensor, int productId,
            OverrideQaqcDataObject overrideObject, CancellationToken cancellationToken);
    }
}
