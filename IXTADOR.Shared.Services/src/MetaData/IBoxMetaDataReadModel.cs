using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.MetaData
{
    /// <summary>
    /// Reads box metadata and edits depth points and orientation.
    /// </summary>
    public interface IBoxMetaDataReadModel
    {
        /// <summary>
        /// Build the MetaData for a specific Box.
        /// </summary>
        /// <param name="boxId">The Id of the Box</param>
        /// <remarks>
        /// This is the top level of the MetaData, which includes information like core size, number of images per core etc
        /// The hierarchy further extends to include a count of available Products in a Box within the Product Model.
        ///  As each Box is just another Product however, we no longer extend the model to include the Product model at the top level
        /// </remarks>
        Task<BoxMetaData> BoxMetaData(string boxId);

        /// <summary>
        /// Build the MetaData for many Boxes.
        /// </summary>
        /// <returns>A mininal list of Box MetaData for each of the boxIds</returns>
        Task<Cachable<IEnumerable<BoxMetaData>>> BoxMetaDataForBorehole(string boreholeId, DateTime? modifiedDate);

        /// <summary>
        /// Returns all depth points of the box.
        /// </summary>
        Task<IEnumerable<BoxDepthPointEditing>> BoxDepthPointEditing(string boxId);

        /// <summary>
        /// Creates or updates the depth point and returns the saved version.
        /// </summary>
        Task<BoxDepthPointEditing> BoxDepthPointCreateOrUpdate(BoxDepthPointEditing depthPoint);

        /// <summary>
        /// Returns whether the delete succeeded.
        /// </summary>
        Task<bool> BoxDepthPointDelete(string projectId, string boxId, string depthPointId);
        /// <summary>
        /// Returns the exception instead of throwing; null means success.
        /// </summary>
        Task<Exception> UpdateBoxOrientation(string boxId, int orientation);
    }
}
