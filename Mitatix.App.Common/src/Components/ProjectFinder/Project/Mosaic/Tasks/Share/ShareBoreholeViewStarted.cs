using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share
{
    /// <summary>
    /// Defines the <see cref="ShareBoreholeViewStarted" />
    /// </summary>
    public class ShareBoreholeViewStarted : Message, IComponentMessage
    {
        /// <summary>
        /// Defines the Type
        /// </summary>
        public const string Type = nameof(ShareBoreholeViewStarted);

        /// <summary>
        /// Initializes a new instance of the <see cref="ShareBoreholeViewStarted"/> class.
        /// </summary>
        public ShareBoreholeViewStarted()
            : base(Type)
        {
        }
    }
}
