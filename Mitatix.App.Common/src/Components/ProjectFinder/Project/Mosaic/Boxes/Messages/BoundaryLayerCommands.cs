/*
 * Messages that change how boundary layers are shown: one sets a layer's opacity, one shows a
 * layer from a BoundaryViewConfig within a project, and one removes a layer from a project. Each
 * is immutable and passes its Type string, which equals the class name, to the base Message
 * constructor.
 */
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages
{
    public class ChangeBoundaryLayerOpacity : Message
    {
        public const string Type = "ChangeBoundaryLayerOpacity";

        /// <summary>
        /// The uniqueId argument is stored as ProviderId, and unlike the other two messages this
        /// one is not marked project-specific.
        /// </summary>
        public ChangeBoundaryLayerOpacity(string uniqueId, double opacity)
            : base(Type)
        {
            this.ProviderId = uniqueId;
            this.Opacity = opacity;
        }

        public string ProviderId { get; }

        public double Opacity { get; }
    }

    public class ShowBoundaryLayerMessage : Message, IProjectSpecific
    {
        public const string Type = "ShowBoundaryLayerMessage";

        public ShowBoundaryLayerMessage(string projectId, BoundaryViewConfig crossReportConfig)
            : base(Type)
        {
            this.ProjectId = projectId;
            this.Config = crossReportConfig;
        }

        public string ProjectId { get; }

        public BoundaryViewConfig Config { get; }
    }

    public class RemoveBoundaryLayerMessage : Message, IProjectSpecific
    {
        public const string Type = "RemoveBoundaryLayerMessage";

        /// <summary>
        /// Takes uniqueId before projectId, the reverse of ShowBoundaryLayerMessage, which takes
        /// projectId first; both are strings, so swapped arguments still compile.
        /// </summary>
        public RemoveBoundaryLayerMessage(string uniqueId, string projectId)
            : base(Type)
        {
            this.ProjectId = projectId;
            this.UniqueId = uniqueId;
        }

        public string UniqueId { get; }

        public string ProjectId { get; }
    }
}
