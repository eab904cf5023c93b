/*
 * Requests that one borehole within a project be selected. It carries both ids and is tagged with
 * IProjectSpecific and with IBoreholeSpecific, which comes from the imported Mosaic messages
 * namespace.
 */
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class SelectBoreholeMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "SelectBoreholeMessage";

        public SelectBoreholeMessage(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }
}
