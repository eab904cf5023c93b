using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.General.DataCorrection
{
	public class ArrayCombiner
	{
		/// <summary>
		/// Combines two datasets of [x, value] pairs, interpolating the secondary values at the primary x positions.
		/// </summary>
		/// <param name="primary">The primary dataset (x[], y[]).</param>
		/// <param name="secondary">The secondary dataset (x[], y[]).</param>
		/// <returns>The combined dataset (x[], y[], combinedY[]).</returns>
		public static double[][] CombineArrays(double[][] primary, double[][] secondary)
		{
			int primaryLength = primary.Length;
			int secondaryLength = secondary.Length;

			// Allocate memory for the combined dataset
			double[][] combined = new double[primaryLength][];

			// We'll keep track of where we are in the secondary dataset
			int secondaryIndex = 0;
			for (int i = 0; i < primaryLength; i++)
			{
				double currentX = primary[i][0];
				double primaryY = primary[i][1];

				// Move the secondaryIndex forward while the 
				// next point is still below current x
				while (secondaryIndex < secondaryLength - 1 
					&& secondary[secondaryIndex][0] < currentX)
				{
					secondaryIndex++;
				}

				double combinedY;
				// Before the first secondary point, with secondaryIndex at 0, the first secondary
				// value is copied and nothing is interpolated.
				if (secondaryIndex > 0 
					&& secondary[secondaryIndex][0] > currentX)
				{
					// Interpolate between secondaryIndex-1 and secondaryIndex
					double x0 = secondary[secondaryIndex - 1][0];
					double y0 = secondary[secondaryIndex - 1][1];
					double x1 = secondary[secondaryIndex][0];
					double y1 = secondary[secondaryIndex][1];

					// Worked example: with points (0,10) and (10,20), currentX=4 gives 10 + 0.4*10
					// = 14.
					combinedY = y0 + (currentX - x0) / (x1 - x0) * (y1 - y0);
				}
				else
				{
					// Exact match, before the first or after the last secondary point
					combinedY = secondary[secondaryIndex][1];
				}

				combined[i] = new double[] { currentX, primaryY, combinedY };
			}
			return combined;
		}

		/// <summary>
		/// Combines a list of datasets of [key, value] pairs onto the keys of the first dataset.
		/// </summary>
		/// <param name="arrayList">A list of datasets where each dataset is represented as a double[][].</param>
		/// <returns>A dataset where each row contains [x, y1, y2, ..., yn] combined from all input datasets.</returns>
		public static double[][] CombineArrays(List<double[][]> arrayList)
		{
			if (arrayList.Count == 0)
				throw new ArgumentException("The input list of arrays cannot be empty.");

			// Preallocate memory for the combined dataset
			double[][] primary = arrayList[0];
			int primaryLength = primary.Length;
			int numberOfDatasets = arrayList.Count;
			double[][] combined = new double[primaryLength][];

			// Fill the combined dataset with keys from the first dataset
			for (int i = 0; i < primaryLength; i++)
			{
				double x = primary[i][0];
				var arrayRow = new double[numberOfDatasets + 1];
				arrayRow[0] = x;
				arrayRow[1] = primary[i][1];
				for(int j=2; j < arrayRow.Length; ++j)
				{
					arrayRow[j] = double.NaN;
				}
				combined[i] = arrayRow;
			}

			// Iterate through the remaining datasets and interpolate their values
			for (int datasetIndex = 1; datasetIndex < numberOfDatasets; datasetIndex++)
			{
				double[][] secondary = arrayList[datasetIndex];
				int secondaryLength = secondary.Length;

				int secondaryIndex = 0;

				for (int i = 0; i < primaryLength; i++)
				{
					double currentX = primary[i][0];
					while (secondaryIndex < secondaryLength - 1 && secondary[secondaryIndex][0] < currentX)
					{
						secondaryIndex++;
					}

					double combinedY;
					if (secondaryIndex > 0 && secondary[secondaryIndex][0] > currentX)
					{
						double x0 = secondary[secondaryIndex - 1][0];
						double y0 = secondary[secondaryIndex - 1][1];
						double x1 = secondary[secondaryIndex][0];
						double y1 = secondary[secondaryIndex][1];

						combinedY = y0 + (currentX - x0) / (x1 - x0) * (y1 - y0);
					}
					else
					{
						combinedY = secondary[secondaryIndex][1];
					}

					combined[i][datasetIndex + 1] = combinedY;
				}
			}

			return combined;
		}
	}
}
