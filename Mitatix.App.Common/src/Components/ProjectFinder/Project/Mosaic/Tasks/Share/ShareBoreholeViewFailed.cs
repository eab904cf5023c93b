using System;

using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share
{
    /// <summary>
    /// Defines the <see cref="ShareBoreholeViewFailed" />
    /// </summary>
    public class ShareBoreholeViewFailed : Message, IComponentMessage
    {
        /// <summary>
        /// Defines the Type
        /// </summary>
        public const string Type = nameof(ShareBoreholeViewFailed);

        /// <summary>
        /// Initializes a new instance of the <see cref="ShareBoreholeViewFailed"/> class.
        /// </summary>
        /// <param name="exception">The exception<see cref="Exception"/>.</param>
        public ShareBoreholeViewFailed(Exception exception)
            : base(Type)
        {
            // May be null; the reducer then stores a null error message.
            this.Exception = exception;
        }

        /// <summary>
        /// Gets Exception.
        /// </summary>
        public Exception Exception { get; }
    }
}
