/*
 * Declares two messages scoped to a borehole that carry only a project id and a borehole id. One
 * clears every selected segment, and the other is named as a borehole segments exception. Neither
 * has logic of its own.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages
{
    //Removes all selected segments
    public class ClearSelectedSegmentsMessage : Message, IProjectSpecific, IBoreholeSpecific, ISegmentDepthEditingMessage
    {
        public new const string Type = "ClearSelectedSegmentsMessage";

        public string BoreholeId { get; }

        public string ProjectId {
            get;
        }

        public ClearSelectedSegmentsMessage(string projectId, string boreholeId) : base(Type) {
            BoreholeId = boreholeId;
            ProjectId = projectId;
        }


    }

    /// <summary>
    /// Despite its name this derives from Message, not System.Exception, so it cannot be thrown.
    /// </summary>
    public class ClearBoreholeSegmentsException : Message, IBoreholeSpecific, ISegmentDepthEditingMessage, IProjectSpecific
    {
        public new const string Type = "ClearBoreholeSegmentsException";

        public string BoreholeId {
            get; set;
        }

        public string ProjectId {
            get;
        }

        public ClearBoreholeSegmentsException(string projectId, string boreholeId) : base(Type) {
            BoreholeId = boreholeId;
            ProjectId = projectId;
        }
    }
}
