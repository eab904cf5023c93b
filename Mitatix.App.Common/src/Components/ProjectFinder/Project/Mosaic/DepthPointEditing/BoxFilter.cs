/*
 * Gives the choices for filtering boxes, each with a display name: all boxes, or only those with
 * no depth information.
 */
using System.ComponentModel.DataAnnotations;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing
{
    public enum BoxFilter
    {
        [Display(Name = "All")]
        All,

        [Display(Name = "No Depth Info")]
        NoDepthInfo
    }
}
