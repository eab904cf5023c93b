/*
 * Distance choices for HDBSCAN clustering. Each member's Display attribute holds the label and
 * description shown for it, so renaming a member leaves its displayed text unchanged.
 */
using System.ComponentModel.DataAnnotations;

namespace Mitatix.App.Common.Services.SpatialDataAnalysis
{
    /// <summary>
    /// The values are implicit, from CosineSimilarity as 0 up to SupremumDistance as 4. Reordering
    /// the members changes their numbers.
    /// </summary>
    public enum HdbscanDistanceFunction
    {
        /// <summary>
        /// Cosine similarity and Pearson correlation are described as similarity and correlation
        /// measures, yet they sit here beside the true distances.
        /// </summary>
        [Display(Name = "Cosine Similarity", Description = "Measures the cosine of the angle between two vectors, indicating the similarity of their directions irrespective of their magnitudes.")]
        CosineSimilarity,

        [Display(Name = "Manhattan Distance", Description = "Also known as city block distance, calculates the distance between two points by summing the absolute differences of their coordinates.")]
        ManhattanDistance,

        [Display(Name = "Euclidean Distance", Description = "Represents the straight-line distance between two points in Euclidean space, calculated using the square root of the sum of squared differences of their coordinates.")]
        EuclideanDistance,

        [Display(Name = "Pearson Correlation", Description = "Measures the linear correlation between two variables, indicating how much they change together relative to their means.")]
        PearsonCorrelation,

        [Display(Name = "Supremum Distance", Description = "Also called Chebyshev distance, computes the maximum absolute difference between the coordinates of two points in space.")]
        SupremumDistance
    }
}
