/*
 * Distance measures offered for clustering, each with display text. For example, points (0,0) and
 * (3,4) are 3+4=7 apart by Manhattan distance and sqrt(9+16)=5 apart by Euclidean distance.
 */
using System.ComponentModel.DataAnnotations;

namespace Mitatix.App.Common.General.SpatialDataAnalysis
{
    public enum DistanceType
    {
        [Display(Name = "Manhattan Distance", Description = "Also known as city block distance, calculates the distance between two points by summing the absolute differences of their coordinates.")]
        ManhattanDistance,
        [Display(Name = "Euclidean Distance", Description = "Represents the straight-line distance between two points in Euclidean space, calculated using the square root of the sum of squared differences of their coordinates.")]
        EuclideanDistance
    }
}
