/*
 * A payload-free, assembly-internal message whose only content is the Type string given to the
 * base.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    internal class UnselectEditingMessage : Message
    {
        public const string Type = "UnselectEditingMessage";

        public UnselectEditingMessage() : base(Type)
        {
        }
    }
}
