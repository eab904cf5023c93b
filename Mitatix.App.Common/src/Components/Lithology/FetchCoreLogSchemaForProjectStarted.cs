/*
 * Message dispatched before the schema request. The reducer marks the named project's schema as
 * fetching and keeps any items it already holds.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Lithology
{
    public class FetchCoreLogSchemaForProjectStarted : Message, ICoreLogTypeSpecific
    {
        public const string Type = nameof(FetchCoreLogSchemaForProjectStarted);

        public FetchCoreLogSchemaForProjectStarted(string projectId, string typeKey) : base(
            nameof(FetchCoreLogSchemaForProjectStarted))
        {
            ProjectId = projectId;
            TypeKey = typeKey;
        }

        public string ProjectId { get; }
        public string TypeKey { get; }
    }
}
