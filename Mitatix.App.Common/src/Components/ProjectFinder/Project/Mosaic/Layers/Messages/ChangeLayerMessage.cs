/*
 * A message pairing a project id and borehole id with a modified ConfiguredLayer and the unique id
 * that layer had before the change, passing its Type constant to the Message base.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages
{
    public class ChangeLayerMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "ChangeLayerMessage";

        public ChangeLayerMessage(string projectId, string boreholeId, ConfiguredLayer layer, string oldUniqueId)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            ModifiedLayer = layer;
            OldUniqueId = oldUniqueId;
        }

        /// <summary>
        /// ProjectId and BoreholeId have public setters, unlike ModifiedLayer and OldUniqueId, so
        /// they can be reassigned after the message is built.
        /// </summary>
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
        public ConfiguredLayer ModifiedLayer { get; }
        public string OldUniqueId { get; }
    }
}
