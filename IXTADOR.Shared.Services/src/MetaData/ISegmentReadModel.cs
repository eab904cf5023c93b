using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.MetaData
{
    /// <summary>
    /// Reads segments for a box or a borehole.
    /// </summary>
    public interface ISegmentReadModel
    {
        /// <summary>
        /// Get the segments for a box.
        /// </summary>
        /// <param name="boxId">Box to retrieve segments for.</param>
        /// <param name="overrideSegments">Intended for exceptional use cases only where we want to retrieve a segment that may have been overidden.</param>
        /// <returns>List of Segments that cover the entire box</returns>
        Task<List<Segment>> GetSegmentsForBox(string boxId, bool overrideSegments = false);

        /// <summary>
        /// Cacheable; overrideSegments has the same meaning as in GetSegmentsForBox.
        /// </summary>
        Task<Cachable<List<Segment>>> GetSegmentsForBorehole(string boreholeId, DateTime? modifiedDate, bool overrideSegments = false);
    }
}
