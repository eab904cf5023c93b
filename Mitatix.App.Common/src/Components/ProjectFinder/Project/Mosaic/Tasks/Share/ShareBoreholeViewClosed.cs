using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share
{
    /// <summary>
    /// Defines the <see cref="ShareBoreholeViewClosed" />
    /// </summary>
    public class ShareBoreholeViewClosed : Message, IComponentMessage
    {
        /// <summary>
        /// Defines the Type
        /// </summary>
        public const string Type = nameof(ShareBoreholeViewClosed);

        /// <summary>
        /// Initializes a new instance of the <see cref="ShareBoreholeViewClosed"/> class.
        /// </summary>
        public ShareBoreholeViewClosed()
            : base(Type)
        {
        }
    }
}
