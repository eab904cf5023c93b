/*
 * Announces that an annotation group instance was removed from a borehole, carrying the project,
 * borehole and group ids; ProjectId and BoreholeId supply the IProjectSpecific and
 * IBoreholeSpecific members.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class DeleteAnnotationGroupInstanceSucceededMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "DeleteAnnotationGroupInstanceSucceededMessage";

        public DeleteAnnotationGroupInstanceSucceededMessage(
            string projectId, 
            string groupId,
            string boreholeId) : base(Type)
        {
            AnnotationGroupId = groupId;
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string AnnotationGroupId { get; }
    }
}
