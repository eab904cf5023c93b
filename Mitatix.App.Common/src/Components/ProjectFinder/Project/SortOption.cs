/*
 * Holds the display name of one sorting choice, settable after construction.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    public class SortOption
    {
        public string Name { get; set; }
    }
}
