using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.MetaData
{
    /// <summary>
    /// Reads SOM info, image files and library files for a box.
    /// </summary>
    public interface IBoxSomInfoReadModel
    {
        /// <summary>
        /// Get SOM Info for a specific Box.
        /// </summary>
        /// <remarks>
        /// This is the top level of the File Category, which are File Groups of 'SOM' type and SomClassGroup 'MultiSom' i.e. DepthMapping.
        /// Note that there can be zero or one instance of this FileType within a given Box.
        /// </remarks>
        Task<IEnumerable<MultiSomClassGroup>> GetBoxSomInfoForBox(string boxId);

        /// <summary>
        /// Get the collection of all SOM Image Files within a specific Box and Group.
        /// </summary>
        /// <param name="boxId">The Id of the Box</param>
        /// <param name="group">The group of SOM.</param>
        /// <remarks>
        /// This retrieves the Second-Level of the SOM 'DepthMapping' File Category hierarchy,
        /// which consists of a collection Image Files (in multi-res format) within TMH format
        /// for a given Box.
        /// </remarks>
        /// <returns>FileInfo of importance to the client</returns>
        Task<IEnumerable<SOMFileGroup>> GetBoxSomImageInfoForBox(string boxId, MultiSomClassGroup group);

        /// <summary>
        /// Get the collection of all SOM Library Files within a specific Box and Group.
        /// </summary>
        /// <param name="boxId">The Id of the Box</param>
        /// <param name="group">The group of SOM.</param>
        /// <remarks>
        /// This retrieves the Second-Level Children of the SOM 'DepthMapping' File Category hierarchy,
        /// which consists of a collection Library Files within TMH format for a given Box.
        /// </remarks>
        /// <returns>FileInfo of importance to the client</returns>
        Task<IEnumerable<SOMFileGroup>> GetBoxLibraryInfoForBox(string boxId, MultiSomClassGroup group);

        /// <summary>
        /// Get the collection of all Multi SOM Classification Files within a specific Box and Group.
        /// </summary>
        /// <param name="boxId">The Id of the Box</param>
        /// <remarks>
        /// This retrieves all of the Second-Level Children of the SOM 'DepthMapping' File Category hierarchy,
        /// which consists of a collection Library Files within TMH format for a given Box.
        /// </remarks>
        /// <returns>FileInfo of importance to the client mapped to a MultiSomClassGroup</returns>
        Task<Dictionary<MultiSomClassGroup, IEnumerable<SOMFileGroup>>> GetAllBoxLibraryInfoForBox(string boxId);

    }
}
