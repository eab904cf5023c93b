/*
 * Reads and writes box metadata and box depth points through an injected microservice request
 * interface, building each request path under the boxmetadata/v1 resource. Reads return whatever
 * the interface deserializes. Failures are handled differently per method: the orientation update
 * hands back the caught exception, depth-point listing turns an HTTP failure into an empty list,
 * and deletion reports a bool. Creating or updating a depth point maps the editing model into a
 * save DTO, sends it, and copies the service's reply back onto the caller's object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;

namespace IXTADOR.Shared.Services.MetaData
{
    public class MicroServiceBoxMetaDataReadModel : IBoxMetaDataReadModel
    {
        /// <summary>
        /// This is the class's only state, and every method sends its request through it.
        /// </summary>
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicroServiceBoxMetaDataReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<BoxMetaData> BoxMetaData(string boxId)
        {
            const string Resource = "boxmetadata/v1";
            // For boxId B1 this requests boxmetadata/v1/box/B1.
            var requestUri = $"{Resource}/box/{boxId}";
            return await _requestInterface.Request<BoxMetaData>(requestUri);
        }

        /// <summary>
        /// Returns null on success and the caught exception on any failure, so callers inspect the
        /// result instead of catching.
        /// </summary>
        public async Task<Exception> UpdateBoxOrientation(string boxId, int orientation)
        {
            const string Resource = "boxmetadata/v1";
            var requestUri = $"{Resource}/box/{boxId}/imageOrientation";
            try
            {
                // The doubled braces are literal braces in the interpolated string, so orientation
                // 90 sends the JSON body { "imageOrientation": 90 }; the using block disposes the
                // response.
                using (HttpResponseMessage response = await _requestInterface.PutData(requestUri, $"{{ \"imageOrientation\": {orientation} }}"))
                {
                    // Turns a non-success status into an exception, which the catch below returns.
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                return ex;
            }

            return null;
        }


        public async Task<Cachable<IEnumerable<BoxMetaData>>> BoxMetaDataForBorehole(string boreholeId, DateTime? modifiedDate = null)
        {
            var resource = "boxmetadata/v1";
            var requestUri = $"{resource}/borehole/{boreholeId}/box";
            var retVal = await _requestInterface.Request<IEnumerable<BoxMetaData>>(requestUri, default(DateTime?));

            return retVal;
        }



        public async Task<IEnumerable<BoxDepthPointEditing>> BoxDepthPointEditing(string boxId)
        {
            var resource = "boxmetadata/v1";
            var requestUri = $"{resource}/box/{boxId}/boxDepthPoint";
            try
            {
                var retVal = await _requestInterface.Request<IList<BoxDepthPointEditing>>(requestUri);
                return retVal;
            }
            catch (HttpRequestException)
            {
                // Only HttpRequestException is mapped to an empty list, so a failed request looks
                // the same as a box without depth points; other exceptions still propagate.
                return Enumerable.Empty<BoxDepthPointEditing>();
            }
        }

        public async Task<BoxDepthPointEditing> BoxDepthPointCreateOrUpdate(BoxDepthPointEditing depthPoint)
        {
            const string Resource = "boxmetadata/v1";
            var requestUri = $"{Resource}/box/{depthPoint.BoxId}/boxDepthPoint";
            // Create and update share one path; the _id set by MapToSaveFormat is what tells them
            // apart.
            var result = await _requestInterface.SaveData(requestUri, MapToSaveFormat(depthPoint));
            return MapFromSaveFormat(result, depthPoint);
        }

        public async Task<bool> BoxDepthPointDelete(string projectId, string boxId, string depthPointId)
        {
            const string Resource = "boxmetadata/v1";
            var requestUri = $"{Resource}/box/{boxId}/boxDepthPoint/{depthPointId}";
            try
            {
                var result = await _requestInterface.DeleteData(requestUri);
                return result.IsSuccessStatusCode;
            }
            catch (HttpNotFound)
            {
                // A point the service cannot find counts as deleted.
                return true;
            }
            catch (Exception)
            {
            }
            // Any other exception is swallowed and reported as false.
            return false;
        }

        BoxDepthPointSaveDeleteFormat MapToSaveFormat(BoxDepthPointEditing depthPoint)
        {
            // The placeholder id "ADDING" is sent as a null _id, so only stored ids reach the
            // service.
            var DTO = new BoxDepthPointSaveDeleteFormat()
            {
                boreholeId = depthPoint.BoreholeId,
                boxId = depthPoint.BoxId,
                _id = depthPoint.DepthPointId == "ADDING" ? null : depthPoint.DepthPointId,
                depthValue = depthPoint.DepthValue,
                canEdit = depthPoint.CanEdit,
                projectId = depthPoint.ProjectId,
                R = depthPoint.R,
                G = depthPoint.G,
                B = depthPoint.B,
                depthPointPercX = depthPoint.DepthPointPercX,
                depthPointPercY = depthPoint.DepthPointPercY,
                rgbHex = depthPoint.RgbHex,

            };
            return DTO;
        }

        /// <summary>
        /// Overwrites and returns the caller's own instance using only the first item of the reply.
        /// The returned id goes into both DepthPointId and _id, while the position and colour hex
        /// fields keep the caller's values.
        /// </summary>
        BoxDepthPointEditing MapFromSaveFormat(List<BoxDepthPointSaveDeleteFormat> result, BoxDepthPointEditing depthPoint)
        {
            var retVal = depthPoint;
            var r = result.FirstOrDefault();
            retVal.BoreholeId = r.boreholeId;
            retVal.BoxId = r.boxId;
            retVal.DepthPointId = r._id;
            retVal._id = r._id;
            retVal.DepthValue = r.depthValue;
            retVal.CanEdit = r.canEdit;
            retVal.ProjectId = r.projectId;
            retVal.R = r.R;
            retVal.G = r.G;
            retVal.B = r.B;
            return retVal;
        }
    }
}
