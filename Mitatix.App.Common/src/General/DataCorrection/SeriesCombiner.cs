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

		/// <summary>
		/// The value of a depth-ordered series at the given depth: the item's own value at one of
		/// its depths, otherwise a straight line between the two items around it. Outside the series
		/// it is NaN, and a NaN neighbour gives NaN.
		/// </summary>
		private static double InterpolateValue(KeyValuePair<double, double>[] items, double depth)
		{
			if (items.Length == 0 || depth < items[0].Key || depth > items[items.Length - 1].Key)
				return double.NaN;

			for (int i = 0; i < items.Length; i++)
			{
				if (items[i].Key == depth)
					return items[i].Value;

				if (i < items.Length - 1 && depth > items[i].Key && depth < items[i + 1].Key)
					return Resampling.GetYValue(items[i].Key, items[i].Value, items[i + 1].Key, items[i + 1].Value, depth);
			}

			return double.NaN;
		}
	}
}
