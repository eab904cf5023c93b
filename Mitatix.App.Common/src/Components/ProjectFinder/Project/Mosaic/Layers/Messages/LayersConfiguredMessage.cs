/*
 * A message pairing a project id and borehole id with a list of ConfiguredLayer entries, passing
 * its Type constant to the Message base.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages
{
    public class LayersConfiguredMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "LayersConfiguredMessage";

        public LayersConfiguredMessage(string projectId, string boreholeId, List<ConfiguredLayer> boreholeConfiguration)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            // The list is kept by reference but exposed only as IEnumerable, so receivers
            // enumerate it without access to the List members; ProjectId and BoreholeId stay
            // settable.
            Configuration = boreholeConfiguration;
        }

        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }

        public IEnumerable<ConfiguredLayer> Configuration { get; }
    }
}
