/*
 * Holds a segment's depth range and its length-error z-score from CalculateZScores.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments
{
    public class SegmentZScore
{
    public double StartDepth { get; set; }

    public double EndDepth { get; set; }

    public double ZScore { get; set; }
}
}
