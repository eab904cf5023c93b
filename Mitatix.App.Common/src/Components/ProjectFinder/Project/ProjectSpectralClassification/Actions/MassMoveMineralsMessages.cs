/*
 * Holds the three messages that MassMoveMinerals dispatches around its work: started before it
 * begins, success after every borehole is done, and failure with the caught exception. Each one
 * carries the project id through IProjectSpecific.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    /// <summary>
    /// Dispatched before any borehole is looked at.
    /// </summary>
    public class MassMoveMineralsStarted : Message, IProjectSpecific
    {
        public const string Type = "MassMoveMineralsStarted";

        public MassMoveMineralsStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    /// <summary>
    /// Dispatched only after every borehole transfer has completed.
    /// </summary>
    public class MassMoveMineralsSuccess : Message, IProjectSpecific
    {
        public const string Type = "MassMoveMineralsSuccess";

        public string ProjectId { get; }

        public MassMoveMineralsSuccess(string projectId)
            : base(Type)
        {
            ProjectId = projectId;
        }
    }

    /// <summary>
    /// Dispatched in place of success. Some boreholes may already have been changed when it is
    /// sent.
    /// </summary>
    public class MassMoveMineralsFailure : Message, IProjectSpecific
    {
        public const string Type = "MassMoveMineralsFailure";

        public MassMoveMineralsFailure(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public Exception Exception { get; }
    }
}
