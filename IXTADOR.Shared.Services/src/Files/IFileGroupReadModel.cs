/*
 * Lists file groups for a box or a borehole, each with an overload that takes a string filter, and
 * aggregates products for a borehole.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using IXTADOR.Shared.Services.Files.DataTransferObjects;

namespace IXTADOR.Shared.Services.Files
{
    public interface IFileGroupReadModel
    {
        Task<IEnumerable<FileGroup>> FileGroupsForBox(string boxId);

        /// <summary>
        /// Filtered form of the box lookup; the signature leaves the format of the filter string
        /// open.
        /// </summary>
        Task<IEnumerable<FileGroup>> FileGroupsForBox(string boxId, string filter);

        Task<IEnumerable<FileGroup>> FileGroupsForBorehole(string boreholeId, string filter);

        Task<IEnumerable<FileGroup>> FileGroupsForBorehole(string boreholeId);

        Task<IEnumerable<ProductAggregation>> ProductAggregationForBorehole(string boreholeId);
    }
}
