/*
 * Holds the messages ReassignSelectedSeries dispatches: started before the series are grouped,
 * success once every borehole's move is done, and failure with the caught exception. Each one
 * exposes its project id through IProjectSpecific.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    /// <summary>
    /// Sent first, before the state is read.
    /// </summary>
    public class ReassignSelectedSeriesStarted : Message, IProjectSpecific
    {
        public const string Type = "ReassignSelectedSeriesStarted";

        public ReassignSelectedSeriesStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    /// <summary>
    /// Sent only after every per-borehole move has been awaited.
    /// </summary>
    public class ReassignSelectedSeriesSuccess : Message, IProjectSpecific
    {
        public const string Type = "ReassignSelectedSeriesSuccess";

        public string ProjectId { get; }

        public ReassignSelectedSeriesSuccess(string projectId)
            : base(Type)
        {
            ProjectId = projectId;
        }
    }

    /// <summary>
    /// Sent in place of success. Moves for boreholes handled before the error are not rolled back.
    /// </summary>
    public class ReassignSelectedSeriesFailure : Message, IProjectSpecific
    {
        public const string Type = "ReassignSelectedSeriesFailure";

        public ReassignSelectedSeriesFailure(string projectId, System.Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public System.Exception Exception { get; }
    }
}
