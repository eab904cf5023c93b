/*
 * Holds a title and a depth alignment strategy, both set once in the constructor and exposed as
 * read-only properties.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports
{
    public class BoreholeDepthAlignmentOption
    {
        public BoreholeDepthAlignmentOption(string title, DepthStrategy.IDepthAlignmentStrategy strategy)
        {
            Title = title;
            Strategy = strategy;
        }

        public string Title { get; }
        public DepthStrategy.IDepthAlignmentStrategy Strategy { get; }
    }
}
