/*
 * An immutable message dispatched when the box request for a borehole begins, carrying the project
 * and borehole ids.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    public class FetchBoxesStarted : Message, IBoreholeSpecific
    {
        /// <summary>
        /// The Type string is "FetchBoxesRequest", not the class name, and handlers that switch on
        /// Type see this value.
        /// </summary>
        public const string Type = "FetchBoxesRequest";

        public FetchBoxesStarted(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }
}
