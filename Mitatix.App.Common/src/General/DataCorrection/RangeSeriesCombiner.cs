using IXTADOR.Shared.Services.Report.Containers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.General.DataCorrection
{
	public class RangeSeriesCombiner
	{
		private struct Range
		{
			public readonly double Start;
			public readonly double End;
			public readonly double Value;
			public Range(double start, double end, double value)
			{
				Start = start;
				End = end;
				Value = value;
			}
		}

		/// <summary>
		/// Each output row is [depth, primary value, secondary value], with NaN where no secondary
		/// range covers that depth. Rows for one primary range come out in depth order, so an
		/// overlap produces two rows at its start and end.
		/// </summary>
		public static List<double[]> CombineRangeSeries(List<RangeReportPoint> primaryItems, List<RangeReportPoint> secondaryItems)
		{
			var result = new List<double[]>();
			// Secondary ranges missing either depth are dropped, and the rest are sorted by Start
			// so the binary search and the Take(index) prefix below stay valid.
			var secondaryRanges = secondaryItems
				.Where(item => item.FromDepth.HasValue && item.ToDepth.HasValue)
				.Select(item => new Range(item.FromDepth.Value, item.ToDepth.Value, item.Value))
				.OrderBy(r => r.Start)
				.ToList();

			foreach (var primaryItem in primaryItems)
			{
				if (!primaryItem.FromDepth.HasValue || !primaryItem.ToDepth.HasValue)
					continue;

				double primaryFrom = primaryItem.FromDepth.Value;
				double primaryTo = primaryItem.ToDepth.Value;

				// find the position of primaryTo among the secondary range starts
				int index = secondaryRanges.BinarySearch(
					new Range(primaryTo, double.NaN, double.NaN), Comparer<Range>.Create((a, b) => a.Start.CompareTo(b.Start)));
				// A negative result is the bitwise complement of the insertion point. Either way
				// index counts the ranges whose Start is at or before primaryTo, except that with
				// equal starts the exact hit found may not be the last one.
				if (index < 0)
					index = ~index;

				// only look at entries before that index
				var prevSecondaryRanges = secondaryRanges
					.Take(index)
					.Where(r => r.End > primaryFrom)
					.ToList();

				double currentStart = primaryFrom;
				var frontBackAdded = false;
				// currentStart only moves forward. Ranges that begin before the part of the
				// primary range already covered are clipped to currentStart, so overlapping
				// secondary ranges never emit depths going backwards.
				foreach (var secondaryRange in prevSecondaryRanges)
				{
					double overlapStart = Math.Max(currentStart, secondaryRange.Start);
					double overlapEnd = Math.Min(primaryTo, secondaryRange.End);

					// Touching ranges (overlapStart == overlapEnd) still pass this check and emit
					// two rows at one depth.
					if (overlapStart > overlapEnd)
						continue;

					// A gap before this overlap is filled with a NaN secondary row at the gap
					// start. For example, primary 0-10 with secondary 4-6 gives rows at 0 (NaN),
					// 4, 6, and then 6 (NaN) from the tail step.
					if (overlapStart > currentStart)
					{
						result.Add(new double[] { currentStart, primaryItem.Value, double.NaN });
						currentStart = overlapStart;
					}

					result.Add(new double[] { overlapStart, primaryItem.Value, secondaryRange.Value });
					result.Add(new double[] { overlapEnd, primaryItem.Value, secondaryRange.Value });
					currentStart = overlapEnd;
					frontBackAdded = true;
				}

				if (currentStart < primaryTo)
				{
					result.Add(new double[] { currentStart, primaryItem.Value, double.NaN });
					frontBackAdded = true;
				}

				// This is reached only when nothing was emitted, which means a zero-length primary
				// range with no overlap. In that case only a single row is written.
				if (!frontBackAdded)
				{
					result.Add(new double[] { primaryFrom, primaryItem.Value, double.NaN });
					if (primaryTo > primaryFrom)
						result.Add(new double[] { primaryTo, primaryItem.Value, double.NaN });
				}
			}

			return result;
		}

		/// <summary>
		/// Binary-search over a sorted array of range-start keys to find the last index
		/// whose key is <= target.  If none, returns -1.
		/// </summary>
		private static int FindFirstOverlappingIndex(double[] starts, double target)
		{
			int lo = 0, hi = starts.Length - 1;
			while (lo <= hi)
			{
				int mid = lo + ((hi - lo) >> 1);
				if (starts[mid] <= target)
					lo = mid + 1;
				else
					hi = mid - 1;
			}
			if (hi < 0)
				return -1;
			return hi;
		}

		// Pairs each primary range with the secondary values inside it,
		// interpolating the secondary series at the range boundaries.
		public static List<double[]> CombineRangeSeries(
			List<RangeReportPoint> primaryItems,
			IList<KeyValuePair<double, double>> secondaryItems)
		{
			var result = new List<double[]>();
			// A null or empty primary list, or a null secondary list, yields an empty list rather
			// than an exception.
			if (primaryItems == null || primaryItems.Count == 0 || secondaryItems == null)
				return result;

			// snapshot and sort the secondary KeyValuePairs by their key
			var sortedSecondary = secondaryItems.OrderBy(kvp => kvp.Key).ToList();

			if (sortedSecondary.Count == 0)
			{
				// No secondary points - just front/back each primary range
				foreach (var primary in primaryItems.Where(p => p.FromDepth.HasValue && p.ToDepth.HasValue))
				{
					result.Add(new double[] { primary.FromDepth.Value, primary.Value, double.NaN });
					if (primary.ToDepth.Value > primary.FromDepth.Value)
						result.Add(new double[] { primary.ToDepth.Value, primary.Value, double.NaN });
				}
				return result;
			}

			// With one secondary point there is nothing to interpolate between, so its value is
			// applied at every primary boundary.
			if (sortedSecondary.Count == 1)
			{
				// exactly one secondary point
				double secondaryValue = sortedSecondary[0].Value;
				foreach (var primary in primaryItems.Where(p => p.FromDepth.HasValue && p.ToDepth.HasValue))
				{
					result.Add(new double[] { primary.FromDepth.Value, primary.Value, secondaryValue });
					if (primary.ToDepth.Value > primary.FromDepth.Value)
						result.Add(new double[] { primary.ToDepth.Value, primary.Value, secondaryValue });
				}
				return result;
			}

			// For each primary range, find the surrounding secondary points and interpolate
			foreach (var primary in primaryItems)
			{
				// Unlike the zero- and one-point paths above, ranges with zero or negative length
				// are skipped entirely here.
				if (!primary.FromDepth.HasValue || !primary.ToDepth.HasValue || primary.FromDepth.Value >= primary.ToDepth.Value)
					continue;

				double fromDepth = primary.FromDepth.Value;
				double toDepth = primary.ToDepth.Value;
				double primaryValue = primary.Value;

				// find first index whose Key >= fromDepth
				var firstIndex = sortedSecondary.FindIndex(kvp => kvp.Key >= fromDepth);
				if (firstIndex < 0)
					firstIndex = sortedSecondary.Count;

				// find first index whose Key > toDepth
				var nextLastIndex = sortedSecondary.FindIndex(kvp => kvp.Key > toDepth);
				if (nextLastIndex < 0)
					nextLastIndex = sortedSecondary.Count;

				// clamp to our allowed range
				int nextFirstIndex = Math.Max(0, firstIndex - 1);
				int nextLastIndex_clamped = Math.Min(sortedSecondary.Count - 1, nextLastIndex);

				// Make sure we have valid indices and the secondary values are within or overlap the primary range
				if (sortedSecondary[nextLastIndex_clamped].Key < fromDepth ||
					sortedSecondary[nextFirstIndex].Key > toDepth)
				{
					// Secondary data doesn't cover this primary range at all, add default points
					double interpolatedValue = InterpolateSecondary(fromDepth, sortedSecondary);
					result.Add(new double[] { fromDepth, primaryValue, interpolatedValue });
					if (toDepth > fromDepth)
						result.Add(new double[] { toDepth, primaryValue, interpolatedValue });
					continue;
				}

				// build the combined array
				double previousSampleX = double.NegativeInfinity;

				// Add fromDepth point when the nearest secondary point lies beyond it
				if (sortedSecondary[firstIndex].Key > fromDepth)
				{
					double interpolatedValue = InterpolateSecondary(fromDepth, sortedSecondary);
					result.Add(new double[] { fromDepth, primaryValue, interpolatedValue });
					previousSampleX = fromDepth;
				}

				// Process secondary points within the range
				for (int i = nextFirstIndex; i <= nextLastIndex_clamped && i < sortedSecondary.Count; ++i)
				{
					var sec = sortedSecondary[i];

					if (sec.Key < fromDepth) 
						continue;

					if (sec.Key > toDepth) 
						break;

					// This keeps depths strictly increasing within one range. A secondary point
					// exactly at fromDepth is dropped when the fromDepth row has already been
					// added.
					if (sec.Key > previousSampleX)
					{
						result.Add(new double[] { sec.Key, primaryValue, sec.Value });
						previousSampleX = sec.Key;
					}
				}

				// Add toDepth point - with secondary value only if we haven't covered it yet
				if (previousSampleX < toDepth)
				{
					double interpolatedValue = InterpolateSecondary(toDepth, sortedSecondary);
					result.Add(new double[] { toDepth, primaryValue, interpolatedValue });
				}
			}

			return result;
		}

		// small helper to interpolate secondary value at any X
		// (assumes secondary is already sorted by Key)
		private static double InterpolateSecondary(double x, List<KeyValuePair<double, double>> secondary)
		{
			if (secondary.Count == 0)
				return double.NaN;

			if (secondary.Count == 1)
				return secondary[0].Value;

			// Handle edge cases
			if (x < secondary[0].Key || x > secondary[secondary.Count - 1].Key)
				return double.NaN;

			for (int i = 0; i < secondary.Count - 1; i++)
			{
				double x0 = secondary[i].Key, y0 = secondary[i].Value;
				double x1 = secondary[i + 1].Key, y1 = secondary[i + 1].Value;

				if (x >= x0 && x <= x1)
					return y0 + (x - x0) * (y1 - y0) / (x1 - x0);
			}

			return double.NaN;
		}
	}
}
