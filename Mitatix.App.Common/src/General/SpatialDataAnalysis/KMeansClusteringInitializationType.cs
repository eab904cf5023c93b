/*
 * Ways to choose the starting cluster means for K-Means, each with a display name and description.
 * Random picks the starting means from the data points. K-Means++ picks one mean at random, then
 * chooses each further mean by its distance from the means already picked, which spreads the
 * starting means apart.
 */
using System.ComponentModel.DataAnnotations;

namespace Mitatix.App.Common.General.SpatialDataAnalysis
{
    public enum KMeansClusteringInitializationType
    {
        [Display(Name = "Random", Description = "Random initialization is a method of initializing the cluster means in the K-Means clustering algorithm. In this method, the initial means are chosen randomly from the data points. This method is simple and it can lead to suboptimal clustering results if the initial means are not representative of the data set.")]
        Random,
        [Display(Name = "K-Means++", Description = "K-Means++ initialization is an improvement over the random initialization method in the K-Means clustering algorithm. In this method, the initial means are chosen in a way that ensures that they are well spread out and representative of the data set. The K-Means++ initialization method starts by choosing one mean randomly from the data points, and then chooses the remaining means based on their distance from the previously chosen means. This method can lead to better clustering results than the random initialization method.")]
        KMeansPlusPlus
    }
}
