using IXTADOR.Shared.Services;
using System.Collections.Generic;
using System.Windows.Input;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.ProductFinder
{
    /// <summary>
    /// One product in the finder list, with its display, grouping, ordering and visibility state.
    /// </summary>
    public interface IProductResult
    {
        /// <summary>
        /// When false, the Opacity value is not offered to the user.
        /// </summary>
        bool ShowOpacity { get; }

        double Opacity { get; }

        string Category { get; }
        string CategoryDescription { get; }

        /// <summary>
        /// A product may be listed under several categories; the set holds no duplicates.
        /// </summary>
        ISet<string> Categories { get; }

        /// <summary>
        /// Null when the product is not tied to one sensor.
        /// </summary>
        Sensor? Sensor { get; }

        /// <summary>
        /// _Not_ the imageId on the server, it's the "name".
        /// What we can use to be able to search.
        /// </summary>
        string UniqueId { get; }

        /// <summary>
        /// Orders products within a category, while CategoryOrder orders the categories.
        /// </summary>
        int Order { get; }

        int CategoryOrder { get; }

        string DisplayName { get; }

        string Description { get; }

        string MoreInformationUrl { get; }

        string SearchableName { get; }

        bool IsVisible { get; set; }

        ICommand ViewMoreInfo { get; }
        ICommand ShowCommand { get; }
        ICommand HideCommand { get; }

        /// <summary>
        /// Flags a product also listed elsewhere, so the UI can treat the repeat differently.
        /// </summary>
        bool IsDuplicate { get; set; }
    }
}
