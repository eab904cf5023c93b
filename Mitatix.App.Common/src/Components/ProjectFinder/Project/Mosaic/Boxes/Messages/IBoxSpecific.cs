/*
 * Tags a message with the identifier of the box it concerns.
 */
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages
{
    public interface IBoxSpecific
    {
        string BoxId { get; }
    }
}
