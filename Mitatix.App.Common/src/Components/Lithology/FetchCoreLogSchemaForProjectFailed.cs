/*
 * Message dispatched when loading a project's core log schema throws. The reducer clears that
 * project's fetching flag and keeps a readable form of Exception as its error message.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Lithology
{
    public class FetchCoreLogSchemaForProjectFailed : Message, ICoreLogTypeSpecific
    {
        public const string Type = nameof(FetchCoreLogSchemaForProjectFailed);

        public FetchCoreLogSchemaForProjectFailed(string projectId, string typeKey, Exception exception) : base(
            nameof(FetchCoreLogSchemaForProjectFailed))
        {
            ProjectId = projectId;
            TypeKey = typeKey;
            Exception = exception;
        }
        
        public string ProjectId { get; }
        public string TypeKey { get; }
        public Exception Exception { get; set; }
    }
}
