/*
 * Carries no data. The only thing it conveys is its Type, which is passed to the base Message.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages
{
    public class CompleteDepthEditing : Message
    {
        public const string Type = "CompleteDepthEditing";

        public CompleteDepthEditing():base(Type)
        {
        }
    }
}
