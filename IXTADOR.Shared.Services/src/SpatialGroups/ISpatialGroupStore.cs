/*
 * Declares cancellable, asynchronous reads and saves of spatial groups for one borehole within a
 * project. A save takes a read-only list of groups and returns a list of group records.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.SpatialGroups
{
    public interface ISpatialGroupStore
    {
        Task<List<SpatialGroupDto>> GetGroupsAsync(string projectId, string boreholeId,
            CancellationToken cancellationToken);

        Task<List<SpatialGroupDto>> SaveGroupsAsync(string projectId, string boreholeId,
            IReadOnlyList<SpatialGroupDto> overrideSpatialGroups, CancellationToken cancellationToken);
    }
}
