/*
 * Reports a successful file-type-alias fetch for one project, carrying the aliases the read model
 * returned.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchProjectFileTypeAliasesSuccess : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectFileTypeAliasesSuccess";
        
        /// <summary>
        /// The constructor accepts an IList but exposes it as an IEnumerable. The same reference is
        /// stored, with no copy made.
        /// </summary>
        public FetchProjectFileTypeAliasesSuccess(string projectId, IList<FileTypeAlias> fileTypeAliases) : base(Type)
        {
            ProjectId = projectId;
            FileTypeAliases = fileTypeAliases;
        }

        public string ProjectId { get; }
        public IEnumerable<FileTypeAlias> FileTypeAliases { get; set; }
    }
}
