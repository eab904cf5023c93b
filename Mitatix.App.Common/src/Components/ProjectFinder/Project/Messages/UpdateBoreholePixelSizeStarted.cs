/*
 * Marks the start of a pixel-size update for one borehole. It holds both ids but implements only
 * IProjectSpecific, so BoreholeId is an ordinary property here.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class UpdateBoreholePixelSizeStarted : Message, IProjectSpecific
    {
        public const string Type = "UpdateBoreholePixelSizeStarted";

        public UpdateBoreholePixelSizeStarted(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }
}
