/*
 * Immutable record of a file group id, a file id and a modification time, stored as given with no
 * null or range checks.
 */
using System;

namespace IXTADOR.Shared.Services.Files
{
    public class FileKey : IFileKey
    {
        public FileKey(string fileGroupId, string fileId, DateTime dateModified)
        {
            FileGroupId = fileGroupId;
            FileId = fileId;
            DateModified = dateModified;
        }

        public string FileGroupId { get; }

        public string FileId { get; }

        public DateTime DateModified { get; }
    }
}
