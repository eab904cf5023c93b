using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.General.Extensions;

namespace IXTADOR.Shared.Services.MetaData
{
    /// <summary>
    /// Writes the segments of a core box through the box metadata service, one HTTP request per
    /// segment, and returns only what the server confirmed.
    /// </summary>
    public class MicroServiceSegmentWriteModel : ISegmentWriteModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicroServiceSegmentWriteModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        /// <exception cref="ArgumentNullException">
        /// 	<paramref name="boxId" /> is <c>null</c>.</exception>
        /// <exception cref="HttpRequestException">A network error has occured while attempting to update the segments.</exception>
        public async Task<IEnumerable<Segment>> UpdateSegmentsForBox(string boxId, IEnumerable<ISegment> segmentsToUpdate)
        {
            // Requests are sent one at a time in input order. An exception from any request ends
            // the loop, and the segments already updated are not returned, even though the server
            // has applied them.
            var segments = new List<Segment>();
            foreach (var segment in segmentsToUpdate)
            {
                var eSegmentToUpdate = ConvertToSaveFormat(segment);

                var updatedSegment = await UpdateServiceRequest(boxId, segment._id, eSegmentToUpdate);
                if (updatedSegment != null)
                    segments.Add(updatedSegment);
            }
            return segments;
        }

        /// <exception cref="ArgumentNullException">
        /// 	<paramref name="boxId" /> is <c>null</c>.</exception>
        /// <exception cref="HttpRequestException">A network error has occured while attempting to save the segments.</exception>
        public async Task<IEnumerable<Segment>> CreateSegmentsForBox(string boxId, IEnumerable<ISegment> segmentsToCreate)
        {
            // As with updates, requests run one after another, and an exception discards the
            // segments created so far.
            var segments = new List<Segment>();
            foreach (var segment in segmentsToCreate)
            {
                var eSegment = ConvertToSaveFormat(segment);
                var savedSegment = await CreateServiceRequest(boxId, eSegment);
                if (savedSegment != null)
                    segments.Add(savedSegment);
            }

            return segments;
        }

        /// <exception cref="ArgumentNullException">
        /// 	<paramref name="boxId" /> is <c>null</c>.</exception>
        /// <exception cref="HttpRequestException">A network error has occured while attempting to save the segment.</exception>
        private async Task<Segment> CreateServiceRequest(string boxId, SegmentSaveFormat segment)
        {
            var url = $"boxmetadata/v1/box/{boxId}/boxSegment/";

            // The id is cleared on the converted copy sent to the server, so the caller's segment
            // keeps its id.
            segment._id = null; //have to explicitly null out _id or it will post to the update service endpoint;

            var parser = new JsonResponseParser();

            var responseBody = parser.SerializeData(segment);
            using (var response = await _requestInterface.SaveData(url, responseBody))
            {
                return await GetSegmentFromResponse(response);
            }
        }

        private static async Task<Segment> GetSegmentFromResponse(HttpResponseMessage response)
        {
            // Only a 200 OK response body is turned into a segment; any other success code, such
            // as 201 or 204, yields null, and the callers then leave that segment out of their
            // results. Non-success codes throw HttpRequestException from EnsureSuccessStatusCode.
            return response.EnsureSuccessStatusCode().StatusCode == System.Net.HttpStatusCode.OK
                ? JsonConvert.DeserializeObject<Segment>(await response.Content.ReadAsStringAsync())
                : null;
        }

        /// <exception cref="ArgumentNullException">
        /// 	<paramref name="boxId" /> is <c>null</c>.</exception>
        /// <exception cref="HttpRequestException">A network error has occured while attempting to delete the segments.</exception>
        public async Task<IEnumerable<ISegment>> DeleteSegmentsForBox(string boxId, IEnumerable<ISegment> segmentsToDelete)
        {
            // The caller's own segment instances are returned, not server copies, because a delete
            // response carries no segment body.
            var deletedSegments = new List<ISegment>();
            foreach (var segment in segmentsToDelete)
            {
                if (await DeleteServiceRequest(boxId, segment._id))
                    deletedSegments.Add(segment);
            }

            return deletedSegments;
        }

        /// <exception cref="ArgumentNullException">
        /// 	<paramref name="boxId" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException">
        /// 	<paramref name="segmentId" /> is <c>null</c>.</exception>
        /// <exception cref="HttpRequestException">A network error has occured while attempting to delete the segments.</exception>
        private async Task<bool> DeleteServiceRequest(string boxId, string segmentId)
        {
            var url = $"boxmetadata/v1/box/{boxId}/boxSegment/{segmentId}/";

            using (var response = await _requestInterface.DeleteData(url))
            {
                // A failed delete returns false instead of throwing, so DeleteSegmentsForBox only
                // drops that segment from its result and carries on with the rest.
                return response.IsSuccessStatusCode;
            }
        }

        /// <exception cref="ArgumentNullException">
        /// 	<paramref name="boxId" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException">
        /// 	<paramref name="segmentId" /> is <c>null</c>.</exception>
        /// <exception cref="HttpRequestException">A network error has occured while attempting to update the segment.</exception>
        private async Task<Segment> UpdateServiceRequest(string boxId, string segmentId, SegmentSaveFormat segment)
        {
            // Update and delete use the same per-segment URL and differ only in HTTP method, so a
            // null segment id gives a URL with an empty segment part.
            var url = $"boxmetadata/v1/box/{boxId}/boxSegment/{segmentId}/";

            using (var response = await _requestInterface.PutData(url, segment))
            {
                return await GetSegmentFromResponse(response);
            }
        }

        private SegmentSaveFormat ConvertToSaveFormat(ISegment segment)
        {
            var eSegmentToCreate = segment.UnsafeConvert<SegmentSaveFormat>(camelCase: true);
            // The pixel size is copied by hand after the general conversion, because the save
            // format spells the member pixelSizeMM while the segment exposes PixelSizeMm.
            eSegmentToCreate.pixelSizeMM = segment.PixelSizeMm;

            return eSegmentToCreate;
        }

        /// <exception cref="ArgumentNullException">
        /// 	<paramref name="projectId" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException">
        /// 	<paramref name="boreholeId" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException">
        /// 	<paramref name="boxId" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException">
        /// 	<paramref name="payload" /> is <c>null</c>.</exception>
        /// <exception cref="HttpRequestException">A network error has occured while attempting to reset the segments.</exception>
        public async Task ResetSegmentsForBoxToOriginal(string projectId, string boreholeId, string boxId, ResetSegmentsForBoxToOriginalPayload payload)
        {
            // The reset goes to the file management service rather than box metadata, and
            // identifies the box by project, borehole and box ids.
            var url = $"filemanagement/v1/segmentation/projectId/{projectId}/boreholeId/{boreholeId}/boxId/{boxId}/reset";

            // The response is ignored; the call completes once the post does.
            await _requestInterface.Post<object, ResetSegmentsForBoxToOriginalPayload>(url, payload);
        }
    }
}
