using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share
{
    /// <summary>
    /// Defines the <see cref="SelectLinkMessage" />
    /// </summary>
    public class SelectLinkMessage : Message, IProjectSpecific
    {
        /// <summary>
        /// Defines the Type
        /// </summary>
        public const string Type = nameof(SelectLinkMessage);

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectLinkMessage"/> class.
        /// </summary>
        /// <param name="projectId">The projectId<see cref="string"/>.</param>
        /// <param name="sharedView">The sharedView<see cref="SharedViewDto"/>.</param>
        public SelectLinkMessage(string projectId, SharedViewDto sharedView)
            : base(Type)
        {
            // Carries the project id so the message can be routed as project-specific alongside
            // the selected shared view.
            this.ProjectId = projectId;
            // Stored as given without a null check.
            this.SharedView = sharedView;
        }

        /// <summary>
        /// Gets the ProjectId.
        /// </summary>
        public string ProjectId { get; }

        /// <summary>
        /// Gets the SharedView.
        /// </summary>
        public SharedViewDto SharedView { get; }
    }
}
