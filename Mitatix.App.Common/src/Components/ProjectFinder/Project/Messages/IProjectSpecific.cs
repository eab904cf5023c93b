/*
 * Tags a message or object with the identifier of the project it concerns.
 */
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Workspace;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public interface IProjectSpecific
    {
        string ProjectId { get; }
    }
}
