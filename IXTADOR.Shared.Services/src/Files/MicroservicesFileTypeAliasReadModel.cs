/*
 * Fetches a project's file type aliases from the file management service and merges
 * project-specific aliases with global ones (ProjectId null). A global alias is kept only when the
 * project has no alias for the same FileTypeID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files.DataTransferObjects;

namespace IXTADOR.Shared.Services.Files
{
    public class MicroservicesFileTypeAliasReadModel : IFileTypeAliasReadModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicroservicesFileTypeAliasReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<IList<FileTypeAlias>> GetsFileTypeAliasForProject(string projectId)
        {
            // A null or empty projectId is sent as the literal path segment "null" instead of an
            // empty segment.
            var url = "filemanagement/v1/filetypealias/projectId/" + (string.IsNullOrEmpty(projectId) ? "null" : projectId);

            var allFileTypeAlias = await _requestInterface.Request<IList<FileTypeAlias>>(url);

            var items = allFileTypeAlias.Where(x => x.ProjectId == projectId).ToList();
            var globalItems = allFileTypeAlias.Where(x => x.ProjectId == null).ToList();

            // Example: a project alias for type 3 and global aliases for types 3 and 5 give the
            // project's 3 plus the global 5. When projectId is null, both filters pick the same
            // aliases, so the check adds nothing twice.
            foreach (var fileTypeAlias in globalItems)
            {
                if (items.FirstOrDefault(x => x.FileTypeID == fileTypeAlias.FileTypeID) == null)
                {
                    items.Add(fileTypeAlias);
                }
            }

            return items;
        }
    }
}
