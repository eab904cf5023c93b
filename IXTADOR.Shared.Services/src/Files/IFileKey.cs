using System;

namespace IXTADOR.Shared.Services.Files
{
    /// <summary>
    /// Contract for identifying a file.
    /// </summary>
    public interface IFileKey
    {
        /// <summary>
        /// ID for grouping files together.
        /// </summary>
        string FileGroupId { get; }

        /// <summary>
        /// ID of the file within a group.
        /// </summary>
        string FileId { get; }

        /// <summary>
        /// The date the file was modified.
        /// </summary>
        DateTime DateModified { get; }
    }
}
