using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share
{
    /// <summary>
    /// Defines the <see cref="ShareBoreholeViewSuccess" />
    /// </summary>
    public class ShareBoreholeViewSuccess : Message, IComponentMessage
    {
        /// <summary>
        /// Defines the Type
        /// </summary>
        public const string Type = nameof(ShareBoreholeViewSuccess);

        /// <summary>
        /// Initializes a new instance of the <see cref="ShareBoreholeViewSuccess"/> class.
        /// </summary>
        /// <param name="shareUrl">The shareUrl<see cref="string"/>.</param>
        public ShareBoreholeViewSuccess(string shareUrl)
            : base(Type)
        {
            // Stored as given; the reducer copies it into ShareBoreholeState.ShareUrl.
            this.ShareUrl = shareUrl;
        }

        /// <summary>
        /// Gets the ShareUrl.
        /// </summary>
        public string ShareUrl { get; internal set; }
    }
}
