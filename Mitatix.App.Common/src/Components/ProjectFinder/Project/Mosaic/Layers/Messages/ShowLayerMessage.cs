/*
 * An immutable message naming a project and a borehole, an image product subsection to add and an
 * optional workspace layer, passing its Type constant to the Message base.
 */
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages
{
    public class ShowLayerMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "ShowLayerMessage";

        /// <summary>
        /// The workspaceLayer parameter defaults to null, so callers that omit it get a message
        /// whose WorkspaceLayer is null.
        /// </summary>
        public ShowLayerMessage(string projectId, string boreholeId, ImageProductSubSection subSectionToAdd, WorkspaceLayer workspaceLayer = null)
            : base(Type)
        {
            ProductToAdd = subSectionToAdd;
            WorkspaceLayer = workspaceLayer;
            BoreholeId = boreholeId;
            ProjectId = projectId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public ImageProductSubSection ProductToAdd { get; }
        public WorkspaceLayer WorkspaceLayer { get; }
    }
}
