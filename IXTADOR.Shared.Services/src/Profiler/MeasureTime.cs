/*
 * Times code blocks and gathers per-name statistics in one process-wide dictionary. Start creates
 * an instance whose stopwatch is already running. Stop or Dispose adds the elapsed time once to
 * the TimeMeasurement for that name, so a using block can end the timing. Report renders the
 * figures as a fixed-width text table, and GetReportData returns them as objects. Both sort by any
 * SortField, and Clear empties the store.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace IXTADOR.Shared.Services.Profiler
{
	public class MeasureTime: IDisposable
	{
		/// <summary>
		/// Plain copy of one name's figures in milliseconds, as returned by GetReportData.
		/// </summary>
		public class TimeMeasurementReport
		{
			public string Name { get; set; }
			public double TotalMs { get; set; }
			public int Count { get; set; }
			public double AverageMs { get; set; }
			public double MaxMs { get; set; }
			public double MinMs { get; set; }

		}

		/// <summary>
		/// Running aggregate for one name, which has no locking of its own; Stop locks the instance
		/// around Record.
		/// </summary>
		public class TimeMeasurement
		{
			private readonly string _name;
			private TimeSpan _total;
			private TimeSpan _min;
			private TimeSpan _max;
			private int _count;

			public TimeMeasurement(string name)
			{
				_name = name;
				_total = TimeSpan.Zero;
				// Min starts at MaxValue and max at MinValue so the first Record replaces both,
				// e.g. a first 5 ms call gives min = max = 5 ms.
				_min = TimeSpan.MaxValue;
				_max = TimeSpan.MinValue;
				_count = 0;
			}

			public void Record(TimeSpan elapsed)
			{
				_total += elapsed;
				_count++;
				if (_min > elapsed)
					_min = elapsed;
				if (_max < elapsed)
					_max = elapsed;
			}

			public TimeSpan Total => _total;
			public int Count => _count;
			public TimeSpan Min => _min;
			public TimeSpan Max => _max;

			public string Report()
			{
				// Columns line up with the Report header: the name is left-justified in 80
				// characters and each figure is right-aligned in 18 with three decimals. The
				// average is total ms over count, e.g. 30 ms over 4 calls gives 7.500.
				return
					$"{_name,-80}{ToMs(_total),18:F3}{_count,18}{ToMs(_total)/_count,18:F3}{ToMs(_max),18:F3}{ToMs(_min),18:F3}";
			}

			private double ToMs(TimeSpan ts)
			{
				// A tick is 100 ns, so there are 10,000 ticks per millisecond, e.g. 25,000 ticks
				// gives 2.5.
				return ts.Ticks/10000.0;
			}

			public TimeMeasurementReport ToReport()
			{
				return new TimeMeasurementReport
				{
					Name = _name,
					TotalMs = ToMs(Total),
					Count = Count,
					AverageMs = ToMs(Total) / Count,
					MaxMs = ToMs(Max),
					MinMs = ToMs(Min)
				};
			}
		}




		/// <summary>
		/// Static, so it is shared by every instance and thread, keyed by the name from GetName.
		/// </summary>
		private static readonly ConcurrentDictionary<string, TimeMeasurement> _measurements= new ConcurrentDictionary<string, TimeMeasurement>();

		public enum SortField { Name, Total, Count, Average, Max, Min }

		private readonly Stopwatch _stopwatch;
		private readonly string _name;
		private bool _disposed;

		/// <summary>
		/// Private, so instances come only from Start; timing begins at construction.
		/// </summary>
		private MeasureTime(string name)
		{
			_name = name;
        	_stopwatch = Stopwatch.StartNew();
		}

		public void Stop()
		{
			// The _disposed guard makes Stop and Dispose record at most once; later calls do
			// nothing.
			if (!_disposed)
			{
				_stopwatch.Stop();
				var elapsed = _stopwatch.Elapsed;
				// The aggregate for a name is created the first time a measurement with that name
				// stops.
				var time = _measurements.GetOrAdd(_name, key => new TimeMeasurement(key));
				// Record updates several fields together, so concurrent stops on the same name
				// must not interleave.
				lock (time)
				{
					time.Record(elapsed);
				}
				_disposed = true;
			}
		}

		public void Dispose()
		{
			Stop();
		}

		/// <summary>
		/// CallerMemberName fills in the calling method's name when the argument is omitted.
		/// </summary>
		public static MeasureTime Start(object @this, [CallerMemberName] string callingMember = null)
		{
			return new MeasureTime(GetName(@this, callingMember));
		}

		private static string GetName(object @this, string callingMember)
		{
			// A string is used as the prefix as given, and any other object gives its runtime
			// type's short name, e.g. Start(this) inside Importer.Run gives "Importer.Run".
			if (@this is string)
				return $"{@this}.{callingMember}";
			return $"{@this.GetType().Name}.{callingMember}";
		}

		public static bool HasReportData => !_measurements.IsEmpty;

		public static string Report(SortField sortField = SortField.Name, bool ascending=true)
		{
			var sb = new StringBuilder();

			sb.AppendLine($"{"Name",-80}{"Total (ms)",18}{"Count",18}{"Average (ms)",18}{"Max (ms)",18}{"Min (ms)",18}");

			IEnumerable<KeyValuePair<string, TimeMeasurement>> q;
			switch (sortField)
			{
				case SortField.Total:
					q = ascending
						? _measurements.OrderBy(kvp => kvp.Value.Total)
						: _measurements.OrderByDescending(kvp => kvp.Value.Total);
					break;
				case SortField.Count:
					q = ascending
						? _measurements.OrderBy(kvp => kvp.Value.Count)
						: _measurements.OrderByDescending(kvp => kvp.Value.Count);
					break;
				case SortField.Average:
					// Sorting uses integer tick division, so fractions of a tick are dropped and
					// near-equal averages may tie.
					q = ascending
						? _measurements.OrderBy(kvp => kvp.Value.Total.Ticks/kvp.Value.Count)
						: _measurements.OrderByDescending(kvp => kvp.Value.Total.Ticks / kvp.Value.Count);
					break;
				case SortField.Max:
					q = ascending
						? _measurements.OrderBy(kvp => kvp.Value.Max)
						: _measurements.OrderByDescending(kvp => kvp.Value.Max);
					break;
				case SortField.Min:
					q = ascending
						? _measurements.OrderBy(kvp => kvp.Value.Min)
						: _measurements.OrderByDescending(kvp => kvp.Value.Min);
					break;
				case SortField.Name:
				// Any unlisted value falls back to ordering by name.
				default:
					q = ascending
						? _measurements.OrderBy(kvp => kvp.Key)
						: _measurements.OrderByDescending(kvp => kvp.Key);
					break;
			}

			foreach (var kvp in q)
			{
				sb.AppendLine(kvp.Value.Report());
			}

			return sb.ToString();
		}

		/// <summary>
		/// Measurements started before Clear still record when stopped, which recreates their
		/// entries.
		/// </summary>
		public static void Clear()
		{
			_measurements.Clear();
		}

		/// <summary>
		/// Uses the same ordering rules as Report but returns one report object per name instead of
		/// text.
		/// </summary>
		public static List<TimeMeasurementReport> GetReportData(SortField sortField = SortField.Name, bool ascending = true)
		{
			var reports = new List<TimeMeasurementReport>();

			IEnumerable<KeyValuePair<string, TimeMeasurement>> q;
			switch (sortField)
			{
				case SortField.Total:
					q = ascending
						? _measurements.OrderBy(kvp => kvp.Value.Total)
						: _measurements.OrderByDescending(kvp => kvp.Value.Total);
					break;
				case SortField.Count:
					q = ascending
						? _measurements.OrderBy(kvp => kvp.Value.Count)
						: _measurements.OrderByDescending(kvp => kvp.Value.Count);
					break;
				case SortField.Average:
					q = ascending
						? _measurements.OrderBy(kvp => kvp.Value.Total.Ticks / kvp.Value.Count)
						: _measurements.OrderByDescending(kvp => kvp.Value.Total.Ticks / kvp.Value.Count);
					break;
				case SortField.Max:
					q = ascending
						? _measurements.OrderBy(kvp => kvp.Value.Max)
						: _measurements.OrderByDescending(kvp => kvp.Value.Max);
					break;
				case SortField.Min:
					q = ascending
						? _measurements.OrderBy(kvp => kvp.Value.Min)
						: _measurements.OrderByDescending(kvp => kvp.Value.Min);
					break;
				case SortField.Name:
				default:
					q = ascending
						? _measurements.OrderBy(kvp => kvp.Key)
						: _measurements.OrderByDescending(kvp => kvp.Key);
					break;
			}

			foreach (var kvp in q)
			{
				reports.Add(kvp.Value.ToReport());
			}

			return reports;
		}
	}
}
