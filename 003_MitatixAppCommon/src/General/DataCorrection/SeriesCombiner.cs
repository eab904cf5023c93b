using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.General.DataCorrection
{
	public partial class SeriesCombiner
	{
		/// <summary>
		/// Output rows cover the union of both series' depths in ascending order. Duplicate depths
		/// are collapsed by the HashSet, and a depth where either series is NaN gets NaN in both
		/// value columns.
		/// </summary>
		public static List<double[]> CombineSeries(List<KeyValuePair<double, double>> primaryItems, List<KeyValuePair<double, double>> secondaryItems)
		{
			var result = new List<double[]>();
			var allDepths = new HashSet<double>();

			foreach (var item in primaryItems)
				allDepths.Add(item.Key);
			foreach (var item in secondaryItems)
				allDepths.Add(item.Key);
			var uniqueSortedDepths = allDepths.OrderBy(x => x).ToArray();

			var primaryArray = primaryItems.ToArray();
			var secondaryArray = secondaryItems.ToArray();

			for (int i = 0; i < uniqueSortedDepths.Length; i++)
			{
				double depth = uniqueSortedDepths[i];

				// Interpolate value for the primary series
				double primaryValue = InterpolateValue(primaryArray, depth);

				// Interpolate value for the secondary series
				double secondaryValue = InterpolateValue(secondaryArray, depth);

				// Check for NaN values
				if (double.IsNaN(primaryValue) || double.IsNaN(secondaryValue))
				{
					result.Add(new double[] { depth, double.NaN, double.NaN });
				}
				else
				{
					result.Add(new double[] { depth, primaryValue, secondaryValue });
				}
			}

			return result;
		}
	}
}
