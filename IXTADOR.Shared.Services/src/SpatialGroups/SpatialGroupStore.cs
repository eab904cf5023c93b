/*
 * Reads and replaces the spatial groups of one project borehole through the microservice request
 * interface. Both calls use the same path built from the two ids. Both turn a null response into
 * an empty list, so callers can always enumerate the result. Saving stamps the given ids onto each
 * group before sending the list with Put.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.SpatialGroups
{
    public class SpatialGroupStore : ISpatialGroupStore
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public SpatialGroupStore(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface ?? throw new ArgumentNullException(nameof(requestInterface));
        }

        public async Task<List<SpatialGroupDto>> GetGroupsAsync(
            string projectId, 
            string boreholeId, 
            CancellationToken cancellationToken)
        {
            // Cancellation is checked only before the request; the token is not passed to the
            // request interface.
            cancellationToken.ThrowIfCancellationRequested();

            var url = ResolveGroupsUrl(projectId, boreholeId);
            var result = await _requestInterface
                .Request<List<SpatialGroupDto>>(url);

            return result ?? new List<SpatialGroupDto>();
        }

        public async Task<List<SpatialGroupDto>> SaveGroupsAsync(
            string projectId,
            string boreholeId,
            IReadOnlyList<SpatialGroupDto> overrideSpatialGroups,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var url = ResolveGroupsUrl(projectId, boreholeId);
            // A null argument is sent as an empty list.
            var overrideGroups = overrideSpatialGroups ?? new List<SpatialGroupDto>();

            // This changes the caller's objects so that each group's ids match the path it is sent
            // to.
            foreach (var sg in overrideGroups)
            {
                sg.ProjectId = projectId;
                sg.BoreholeId = boreholeId;
            }

            var result = await _requestInterface
                .Put<List<SpatialGroupDto>, IReadOnlyList<SpatialGroupDto>> (url, overrideGroups);

            return result ?? new List<SpatialGroupDto>();
        }

        /// <summary>
        /// The ids are inserted into the path as given.
        /// </summary>
        private static string ResolveGroupsUrl(string projectId, string boreholeId) =>
            $"boreholemetadata/v1/spatial/projectId/{projectId}/boreholeId/{boreholeId}";
    }
}
