/*
 * Sends an override body as a PUT to the file-management override route for one box, sensor and
 * product. A non-success status raises an error to the caller, while a JSON read error from the
 * empty reply is swallowed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.ProductOverride
{
	
	public class MicroserviceProductOverride : IProductOverride
	{
		private readonly IMicroServiceRequestInterface _requestInterface;

		public MicroserviceProductOverride(IMicroServiceRequestInterface requestInterface)
		{
			_requestInterface = requestInterface;
		}

		public async Task OverrideProduct(string boxId, Sensor sensor, int productId, OverrideQaqcDataObject overrideObject, CancellationToken cancellationToken)
		{
			// The sensor enum is cast to int, so its numeric value, not its name, goes into the
			// path.
			string putUrl = string.Format("filemanagement/v1/imageproduct/box/{0}/sensor/{1}/product/{2}/override", boxId, (int)sensor, productId);

			try
			{
				var response = await _requestInterface.PutData<OverrideQaqcDataObject>(putUrl, overrideObject, null, true);
				response.EnsureSuccessStatusCode();
			}
			catch (JsonReaderException)
			{
				// This is expected, since we're not getting anything back.
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
