/*
 * Plain holder for one boundary line's depth and its start and end positions as percentages along
 * X and height, with no change notification.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes
{
    public class BoundaryLineDisplayModel
    {
        public double Depth { get; set; }

        //X positioning
        public double PercentStartX { get; set; }

        public double PercentEndX { get; set; }

        //Height positioning
        public double PercentStartY { get; set; }

        public double PercentEndY { get; set; }
    }
}
