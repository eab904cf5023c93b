/*
 * Datum zone label: DisplayTitle adds the Number in brackets only above one, so Number 2 shows
 * "Title (2)".
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports.DepthStrategy
{
    public class DatumZone
    {
        public string DisplayTitle => Number > 1 ? $"{Title} ({Number})" : Title;

        public string Title { get; set; }
        public int Number { get; set; }
    }
}
