using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.MetaData
{
    /// <summary>
    /// Creates, updates, deletes and resets segments of a box.
    /// </summary>
    public interface ISegmentWriteModel
    {
        /// <summary>
        /// Update segments
        /// </summary>
        /// <param name="boxId">The box containing the segments to be updated.</param>
        /// <param name="segmentsToUpdate">The segment objects to update.</param>
        /// <returns>A task that results in the updated segments as a consequence being synchronous only.</returns>
        Task<IEnumerable<Segment>> UpdateSegmentsForBox(string boxId, IEnumerable<ISegment> segmentsToUpdate);

        /// <summary>
        /// Create new segments
        /// </summary>
        /// <param name="boxId">The box to contain the new segments.</param>
        /// <param name="segmentsToCreate">The segment objects to create.</param>
        /// <returns>A task that results in the created segments as a consequence being synchronous only.</returns>
        Task<IEnumerable<Segment>> CreateSegmentsForBox(string boxId, IEnumerable<ISegment> segmentsToCreate);

        /// <summary>
        /// Delete segments in a box
        /// </summary>
        /// <param name="boxId">The box containing the segments to be deleted.</param>
        /// <param name="segmentsToDelete">The segment objects to delete.</param>
        /// <returns>A task that results in the deleted segments as a consequence being synchronous only.</returns>
        Task<IEnumerable<ISegment>> DeleteSegmentsForBox(string boxId, IEnumerable<ISegment> segmentsToDelete);

        /// <summary>
        /// Reset segments of a box to original values. Any prior modifications will be lost.
        /// </summary>
        /// <param name="projectId">The project containing the borehole.</param>
        /// <param name="boreholeId">The borehole of the box.</param>
        /// <param name="boxId">The box to reset the segments for.</param>
        /// <returns></returns>
        Task ResetSegmentsForBoxToOriginal(string projectId, string boreholeId, string boxId, ResetSegmentsForBoxToOriginalPayload payload);
    }
}
