/*
 * Three project-scoped messages for opening, closing and leaving project exploration; each carries
 * only a project id and passes its own Type string to the Message base, so handlers can tell them
 * apart by that string.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class NavigateToProjectExplorationMessage : Message, IProjectSpecific 
    {
        public const string Type = "NavigateToProjectExplorationMessage";
        /// <summary>
        /// The setter is private and only the constructor assigns it, so the id stays fixed once
        /// the message exists.
        /// </summary>
        public string ProjectId { get; private set; }

        public NavigateToProjectExplorationMessage(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }

    public class CloseProjectExplorationMessage : Message, IProjectSpecific
    {
        public const string Type = "CloseProjectExplorationMessage";
        public string ProjectId { get; private set; }

        public CloseProjectExplorationMessage(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }

    public class NavigateAwayFromProjectExplorationMessage : Message, IProjectSpecific
    {
        public const string Type = "NavigateAwayFromProjectExplorationMessage";
        public string ProjectId { get; private set; }

        public NavigateAwayFromProjectExplorationMessage(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }
}
