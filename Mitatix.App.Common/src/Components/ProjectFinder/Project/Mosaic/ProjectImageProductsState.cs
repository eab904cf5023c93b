using System;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic
{
    /// <summary>
    /// Represents the state of all the borehole image products for a given project.
    /// </summary>
    public class ProjectImageProductsState : INetworkState
    {
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is fetching.
        /// </summary>
        public bool IsFetching { get; set; }

        /// <summary>
        /// Gets or sets the last updated date.
        /// </summary>
        public DateTime? LastUpdated { get; set; }
    }
}
