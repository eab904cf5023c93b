using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.General.DataCorrection
{
	public partial class DataReduction
	{
		/// <summary>
		/// Reduces the number of points in a dataset by removing redundant points
		/// where the slope between adjacent points is the same for all dimensions.
		/// </summary>
		/// <param name="dataset">The dataset where each row contains [x, y1, y2, ..., yn].</param>
		/// <returns>A reduced dataset with redundant points removed.</returns>
		public static List<double[]> ReduceDataset(List<double[]> dataset)
		{
			// Two or fewer points are returned as the same list instance, not a copy.
			if (dataset == null || dataset.Count <= 2)
				return dataset;

			var reducedDataset = new List<double[]>();

			// Add the first point to the reduced dataset
			reducedDataset.Add(dataset[0]);

			// The endpoints are always kept. Each test looks at the original neighbours, not the
			// last point kept, so a long straight run is thinned down to its two ends.
			for (int i = 1; i < dataset.Count - 1; i++)
			{
				var prevPoint = dataset[i - 1];
				var currentPoint = dataset[i];
				var nextPoint = dataset[i + 1];

				// Check if the current point is redundant
				if (!ArePointsRedundant(prevPoint, currentPoint, nextPoint))
				{
					reducedDataset.Add(currentPoint);
				}
			}

			// Add the last point to the reduced dataset
			reducedDataset.Add(dataset[dataset.Count - 1]);

			return reducedDataset;
		}

		/// <summary>
		/// Determines if the current point is redundant by comparing slopes between
		/// the previous and next points for all dimensions.
		/// </summary>
		/// <param name="prev">The previous point [x, y1, y2, ..., yn].</param>
		/// <param name="current">The current point [x, y1, y2, ..., yn].</param>
		/// <param name="next">The next point [x, y1, y2, ..., yn].</param>
		/// <returns>True if the current point is redundant; otherwise, false.</returns>
		private static bool ArePointsRedundant(double[] prev, double[] current, double[] next)
		{
			// Dimensions are taken from prev.Length, so all rows must have the same width.
			for (int dim = 1; dim < prev.Length; dim++) // Skip x-dimension
			{
				double slopePrevToCurrent = CalculateSlope(prev[0], prev[dim], current[0], current[dim]);
				double slopeCurrentToNext = CalculateSlope(current[0], current[dim], next[0], next[dim]);

				// Compare slopes with tolerance
				if (!AreSlopesEqual(slopePrevToCurrent, slopeCurrentToNext))
				{
					return false; // If any dimension has a significant slope difference, the point is not redundant
				}
			}

			return true; // All dimensions have the same slope, so the point is redundant
		}

		private static bool AreSlopesEqual(double slope1, double slope2, double tolerance = 1e-9)
		{
			// A NaN slope, as comes from equal x values or NaN values, always keeps the point.
			if (double.IsNaN(slope1) || double.IsNaN(slope2))
				return false; // NaN slopes are never treated as equal

			return Math.Abs(slope1 - slope2) < tolerance;
		}

		/// <summary>
		/// Each inner list is one series sharing point indices with the others. A point is dropped
		/// only when it is identical to both of its neighbours in every series, so every series
		/// keeps the same indices.
		/// </summary>
		public static List<double[][]> ReduceDataset(List<List<double[]>> dataset)
		{
			// The point count is taken from dataset[0], so all series must have at least that many
			// points.
			if (dataset == null || dataset.Count == 0 || dataset[0].Count <= 2)
				return ConvertToDoubleArray(dataset); // No reduction needed for small datasets

			int numberOfPoints = dataset[0].Count;
			int dimensionCount = dataset.Count; // Number of series

			// Preallocate the reduced dataset
			var reducedDataset = InitializeReducedDataset(dimensionCount);

			// Add the first point to the reduced dataset
			for (int dim = 0; dim < dimensionCount; dim++)
			{
				reducedDataset[dim].Add(dataset[dim][0]);
			}

			// Check each point for redundancy
			for (int pointIndex = 1; pointIndex < numberOfPoints - 1; pointIndex++)
			{
				bool isRedundant = true; // Assume redundancy until proven otherwise

				for (int dim = 0; dim < dimensionCount; dim++)
				{
					var prevPoint = dataset[dim][pointIndex - 1];
					var currentPoint = dataset[dim][pointIndex];
					var nextPoint = dataset[dim][pointIndex + 1];

					// If any dimension shows non-redundancy, mark the point as significant
					if (!ArePointsIdentical(prevPoint, currentPoint) || !ArePointsIdentical(currentPoint, nextPoint))
					{
						isRedundant = false;
						break;
					}
				}

				// If any dimension is not redundant, add the point to the reduced dataset
				if (!isRedundant)
				{
					for (int entry = 0; entry < dataset.Count; entry++)
					{
						reducedDataset[entry].Add(dataset[entry][pointIndex]);
					}
				}
			}

			// Add the last point to the reduced dataset
			for (int dim = 0; dim < dimensionCount; dim++)
			{
				reducedDataset[dim].Add(dataset[dim][numberOfPoints - 1]);
			}

			// Convert List<List<double[]>> to List<double[][]> for the final output
			return ConvertToDoubleArray(reducedDataset);
		}

		// Initializes storage for reduced dataset
		private static List<List<double[]>> InitializeReducedDataset(int dimensionCount)
		{
			var reducedDataset = new List<List<double[]>>();
			for (int dim = 0; dim < dimensionCount; dim++)
			{
				reducedDataset.Add(new List<double[]>());
			}
			return reducedDataset;
		}

		// Converts List<List<double[]>> to List<double[][]>
		private static List<double[][]> ConvertToDoubleArray(List<List<double[]>> dataset)
		{
			var convertedDataset = new List<double[][]>();
			foreach (var dimension in dataset)
			{
				convertedDataset.Add(dimension.ToArray());
			}
			return convertedDataset;
		}

		/// <summary>
		/// Slope from (x1, y1) to (x2, y2). Equal x values give NaN, so such a point is kept.
		/// </summary>
		private static double CalculateSlope(double x1, double y1, double x2, double y2)
		{
			if (x2 == x1)
				return double.NaN;

			return (y2 - y1) / (x2 - x1);
		}

		/// <summary>
		/// True when both points have the same length and every value is equal; two NaN values
		/// count as equal.
		/// </summary>
		private static bool ArePointsIdentical(double[] point1, double[] point2)
		{
			if (point1.Length != point2.Length)
				return false;

			for (int i = 0; i < point1.Length; i++)
			{
				if (!point1[i].Equals(point2[i]))
					return false;
			}

			return true;
		}
	}
}
