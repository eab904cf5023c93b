/*
 * Marks the start of a file-type-alias fetch for one project. It holds only the project id and is
 * tagged project-specific.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchProjectFileTypeAliasesStarted : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectFileTypeAliasesStarted";
        
        public FetchProjectFileTypeAliasesStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
