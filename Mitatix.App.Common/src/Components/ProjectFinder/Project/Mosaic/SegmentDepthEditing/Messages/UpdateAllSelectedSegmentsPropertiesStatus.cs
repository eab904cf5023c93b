/*
 * Declares the started, success and failed status messages for updating the properties of all
 * selected segments in a borehole. All three carry the same project and borehole ids, so a
 * receiver can match an outcome to its start. Only the failure message adds the exception that
 * ended the update.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages
{
    /// <summary>
    /// Has no payload beyond the ids, so it marks only that the update began.
    /// </summary>
    public class UpdateAllSelectedSegmentsPropertiesStarted : Message, IBoreholeSpecific, ISegmentDepthEditingMessage, IProjectSpecific
    {
        public const string Type = "UpdateAllSelectedSegmentsPropertiesStarted";
        public string ProjectId { get; }
        public string BoreholeId { get; }

        public UpdateAllSelectedSegmentsPropertiesStarted(string projectId, string boreholeId)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
    }

    /// <summary>
    /// Like the started message, it carries no result data, only the ids.
    /// </summary>
    public class UpdateAllSelectedSegmentsPropertiesSuccess : Message, IBoreholeSpecific, ISegmentDepthEditingMessage, IProjectSpecific
    {
        public const string Type = "UpdateAllSelectedSegmentsPropertiesSuccess";
        public string ProjectId { get; }
        public string BoreholeId { get; }

        public UpdateAllSelectedSegmentsPropertiesSuccess(string projectId, string boreholeId)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
    }

    public class UpdateAllSelectedSegmentsPropertiesFailed : Message, IBoreholeSpecific, ISegmentDepthEditingMessage, IProjectSpecific
    {
        public const string Type = "UpdateAllSelectedSegmentsPropertiesFailed";
        public string ProjectId { get; }
        public string BoreholeId { get; }
        /// <summary>
        /// The error that ended the update, stored exactly as passed in.
        /// </summary>
        public Exception Exception { get; }

        public UpdateAllSelectedSegmentsPropertiesFailed(string projectId, string boreholeId, Exception exception)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
        }
    }
}
