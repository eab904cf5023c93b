/*
 * Lists the file type aliases defined for one project.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using IXTADOR.Shared.Services.Files.DataTransferObjects;

namespace IXTADOR.Shared.Services.Files
{
    public interface IFileTypeAliasReadModel
    {
        Task<IList<FileTypeAlias>> GetsFileTypeAliasForProject(string projectId);
    }
}
