/*
 * Three Redux messages mark one boundary-report generation run: its start, its success, or its
 * failure with the exception. None of them carries a project id or implements IProjectSpecific, so
 * the message alone does not show which project a run belongs to.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class GenerateProjectBoundaryReportsFromExternalReportCollectionStartMessage : Message
    {
        /// <summary>
        /// The Type strings say "For" where the class names say "From". Code that matches on type
        /// must use these strings.
        /// </summary>
        public const string Type = "GenerateProjectBoundaryReportsForExternalReportCollectionStart";

        public GenerateProjectBoundaryReportsFromExternalReportCollectionStartMessage() : base(Type)
        {
        }
    }

    public class GenerateProjectBoundaryReportsFromExternalReportCollectionSuccessMessage : Message
    {
        public const string Type = "GenerateProjectBoundaryReportsForExternalReportCollectionSuccess";

        public GenerateProjectBoundaryReportsFromExternalReportCollectionSuccessMessage() : base(Type)
        {
        }
    }

    public class GenerateProjectBoundaryReportsFromExternalReportCollectionFailureMessage : Message
    {
        public const string Type = "GenerateProjectBoundaryReportsForExternalReportCollectionFailure";

        public GenerateProjectBoundaryReportsFromExternalReportCollectionFailureMessage(Exception error) : base(Type)
        {
            Error = error;
        }

        public Exception Error { get; }
    }
}
