/*
 * Holds one named measurement series along a depth axis, both as plain (depth, value) pairs and as
 * range points with from/to depths, and serves down-sampled, workspace-filtered views of it.
 * Mutating methods edit the raw lists, reset the cached Total and stamp _lastUpdate. The nested
 * DepthSeriesValues views share those same lists and rebuild their arrays only when that stamp, or
 * the workspace's range for the series, has changed. SelectedValue picks or creates the view for
 * the workspace returned by GetSelectedWorkspace, so ItemsGapsAsNaN, ChipReportItems, Total and
 * the range methods all follow the current workspace. Build inserts NaN gap markers where depth
 * spacing jumps, and the colour properties prefer a resolver's mineral colour over the stored RGB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.Report.Containers;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Report.Settings;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Report
{
  public class DepthSeries : IMineralColour
  {
    /// <summary>
    /// Invoked on each read of SelectedValue and Title; when it is null or returns null, the view
    /// with no workspace filter is used.
    /// </summary>
    public Func<WorkspaceDTO> GetSelectedWorkspace { get; set; }
    /// <summary>
    /// Sentinel for a missing reading. The gap and down-sampling code tests for this constant
    /// directly, independent of the nullValue passed to the constructor.
    /// </summary>
    public const double DefaultNullSeriesValueIndicator = -9999d;

    /// <summary>
    /// Cached views keyed by workspace id: "NULL" when no workspace is selected, and "null" both
    /// for a workspace without an id and for OriginalValue.
    /// </summary>
    private readonly Dictionary<string, DepthSeriesValues> _optimizedValues = new Dictionary<string, DepthSeriesValues>();

    private readonly List<KeyValuePair<double, double>> _values = new List<KeyValuePair<double, double>>();
    private readonly List<RangeReportPoint> _chipReportValues = new List<RangeReportPoint>();
    private readonly bool _zeroIsNull;
    private readonly double _nullValue;
    private bool _isSelected;
    /// <summary>
    /// Set by every mutation; each view compares it with the stamp it last built from to decide
    /// whether to rebuild.
    /// </summary>
    private DateTime _lastUpdate = DateTime.Now;
    /// <summary>
    /// Guards only the lookup-and-add on _optimizedValues; the view's rebuild runs outside the
    /// lock.
    /// </summary>
    private object locker = new object();
    /// <summary>
    /// Point budget per view; above it, the views average points into buckets.
    /// </summary>
    private int _maxItems = 1000;
    public Func<IMineralColorResolver> MineralColorResolver { get; set; }



    public bool IsChipReport
    {
      // True once any range point has both bounds; points added through InsertChip always have
      // both.
      get { return _chipReportValues.Any(x => x.ToDepth.HasValue && x.FromDepth.HasValue); }
    }


    public CategorizationSettings CategorizationSettings { get; set; }

    protected DepthSeriesValues SelectedValue
    {
      get
      {
        DepthSeriesValues result;
        var workspace = GetSelectedWorkspace?.Invoke();
        var key = workspace == null ? "NULL" : workspace._id ?? "null";
        lock (locker)
        {
          if (!_optimizedValues.TryGetValue(key, out result))
          {
            result = new DepthSeriesValues(_values, _chipReportValues, Name, workspace, _zeroIsNull, _nullValue)
            {
              MaxItems = _maxItems
            };
            _optimizedValues.Add(key, result);
          }
        }
        // Each read refreshes the view through UpdateValues, so the returned object reflects data
        // added since the last read and any change to the workspace's range.
        result.UpdateValues(_lastUpdate);
        return result;
      }
    }

    /// <summary>
    /// Unfiltered view: it is built with no workspace, so its values pass through without range
    /// clipping.
    /// </summary>
    protected DepthSeriesValues OriginalValue
    {
      get
      {
        DepthSeriesValues result;
        var key = "null";
        lock (locker)
        {
          if (!_optimizedValues.TryGetValue(key, out result))
          {
            result = new DepthSeriesValues(_values, _chipReportValues, Name, null, _zeroIsNull, _nullValue)
            {
              MaxItems = _maxItems
            };
            _optimizedValues.Add(key, result);
          }
        }
        result.UpdateValues(_lastUpdate);
        return result;
      }
    }

    public int MaximumDataPoints
    {
      get { return _maxItems; }
      set
      {
        _maxItems = value;
        _lastUpdate = DateTime.Now;
        // Existing views are rebuilt immediately with the new budget; views created later pick up
        // _maxItems in their initializer.
        foreach (var optimizedValuese in _optimizedValues.Values)
        {
          optimizedValuese.MaxItems = value;
          optimizedValuese.UpdateValues(_lastUpdate);
        }
      }
    }

    public int TotalDataPoints
    {
      get { return _values.Count(); }
    }

    public int TotalChipReportDataPoints
    {
      get { return _chipReportValues.Count(); }
    }

    public double ReportFromDepth
    {
      get
      {
        // Min throws InvalidOperationException on an empty _values list. When there is exactly one
        // range point, its FromDepth is reported instead.
        var result = _values.ToList().Min(x => x.Key);

        if (_chipReportValues.Count == 1)
        {
          var item = _chipReportValues.First();
          result = item.FromDepth.Value;
        }

        return result;
      }
    }

    public double ReportToDepth
    {
      get
      {
        // Mirrors ReportFromDepth: the largest depth, or the single range point's ToDepth.
        var result = _values.ToList().Max(x => x.Key);
        if (_chipReportValues.Count == 1)
        {
          var item = _chipReportValues.First();
          result = item.ToDepth.Value;
        }

        return result;
      }
    }

    public string Name { get; private set; }
    /// <summary>
    /// Matches the lowercased key the views use for the workspace's Series map, and keys
    /// CategorizationSettings.
    /// </summary>
    public string UniqueId { get { return Name.ToLowerInvariant(); } }

    public string Title
    {
      get
      {
        string workspaceName = null;
        // Precedence is a title set by SetColour, then the workspace's name for this series, then
        // Name.
        if (GetSelectedWorkspace?.Invoke() != null)
        {
          workspaceName = GetSelectedWorkspace?.Invoke().GetWorkspaceName(Name, SensorTitle, ReportName);

        }
        return _title ?? workspaceName ?? Name;
      }
      private set { _title = value; }
    }

    public bool Visible
    {
      get { return _visible; }
      set
      {
        _visible = value;
        // Listeners are notified on every assignment, even when the value is unchanged.
        VisibilityDidChange?.Invoke();
      }
    }

    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        _isSelected = value;
      }
    }

    public bool HasMineralColour { get { return _mineralColour != null; } }

    private IMineralColour _mineralColour
    {
      // Resolved by Title on every read, so R, G, B and HasMineralColour each call the resolver,
      // and a Title change made by SetColour changes which colour is found.
      get { return MineralColorResolver?.Invoke().ResolveColor(Title); }
    }

    public int R
    {
      // The resolver's colour wins; the RGB stored by SetColour is the fallback.
      get { return _mineralColour?.R ?? _r; }
    }

    public int G
    {
      get { return _mineralColour?.G ?? _g; }
    }

    public int B
    {
      get { return _mineralColour?.B ?? _b; }
    }

    public bool IsColourSet { get; private set; }
    public string ShortCode { get; private set; }

    public bool ZeroIsNull { get { return _zeroIsNull; } }

    public Action VisibilityDidChange { get; set; }

    /// <summary>
    /// nullValue defaults to the -9999 sentinel. It feeds IsGap and the workspace filters, while
    /// the sentinel checks elsewhere use the constant.
    /// </summary>
    public DepthSeries(string name, bool zeroIsNull, double nullValue = DefaultNullSeriesValueIndicator)
    {
      Name = name;
      ShortCode = name;
      _zeroIsNull = zeroIsNull;
      _nullValue = nullValue;
      CategorizationSettings = new CategorizationSettings(UniqueId);
    }

    public void Add(double depth, double value)
    {
      var item = new KeyValuePair<double, double>(depth, value);
      _values.Add(item);

      // Resetting _total to NaN marks the cached sum stale, and the new stamp makes each view
      // rebuild on its next read; the other mutators below do the same.
      _total = double.NaN;
      _lastUpdate = DateTime.Now;
    }

    public void AddChipToSeries(double depth, double value, double? fromDepth, double? toDepth)
    {
      var item = new RangeReportPoint(depth, value, fromDepth, toDepth);
      _chipReportValues.Add(item);

      _total = double.NaN;
      _lastUpdate = DateTime.Now;
    }


    public void RemoveAt(int index)
    {
      _values.RemoveAt(index);

      _total = double.NaN;
      _lastUpdate = DateTime.Now;
    }

    public void RemoveChipAt(int index)
    {
      _chipReportValues.RemoveAt(index);

      _total = double.NaN;
      _lastUpdate = DateTime.Now;
    }

    public void Insert(int index, double depth, double value)
    {
      var item = new KeyValuePair<double, double>(depth, value);
      _values.Insert(index, item);

      _total = double.NaN;
      _lastUpdate = DateTime.Now;
    }

    /// <summary>
    /// Only a point with both bounds goes into the range list. Otherwise the depth and value go
    /// into the plain list and the bounds are dropped.
    /// </summary>
    public void InsertChip(int index, double depth, double value, double? fromDepth, double? toDepth)
    {
      if (fromDepth != null && toDepth != null)
      {
        var item = new RangeReportPoint(depth, value, fromDepth, toDepth);
        _chipReportValues.Insert(index, item);
      }
      else
      {
        var item = new KeyValuePair<double, double>(depth, value);
        _values.Insert(index, item);
      }

      _total = double.NaN;
      _lastUpdate = DateTime.Now;
    }

    public void Clear()
    {
      _total = double.NaN;
      _lastUpdate = DateTime.Now;
      _values.Clear();
    }

    public void AddRange(IEnumerable<KeyValuePair<double, double>> seriesRange)
    {
      _values.AddRange(seriesRange);

      _total = double.NaN;
      _lastUpdate = DateTime.Now;
    }

    private double _total = double.NaN;

    public double Total
    {
      get
      {
        // NaN doubles as the "not computed" flag. The sum runs over the selected view's points,
        // which above MaximumDataPoints are bucket averages, and NaN gap markers count as 0; for
        // example, 2, NaN, 4 gives 6.
        return double.IsNaN(_total) ? _total = ItemsGapsAsNaN.Sum(x => double.IsNaN(x.Value) ? 0 : x.Value) : _total;
      }
    }

    /// <summary>
    /// A point is a gap when its value matches the series' null value, is NaN, or is 0 while zero
    /// counts as null.
    /// </summary>
    private static bool IsGap(KeyValuePair<double, double> keyValuePair, bool zeroValueRepresentsNull, double nullValue)
    {
      return keyValuePair.Value.IsEqual(nullValue) || double.IsNaN(keyValuePair.Value) ||
             (zeroValueRepresentsNull && keyValuePair.Value == 0);
    }

    private bool _visible = true;

    public void SetColour(IMineralColour mineralGroup, Func<IMineralColorResolver> mineralColorResolver)
    {
      // Copies the naming and stored RGB from the mineral group; a blank Name takes the group's
      // title.
      ShortCode = mineralGroup.ShortCode;
      Title = mineralGroup.Title;
      if (Name.Trim() =="") Name = Title;
      _r = mineralGroup.R;
      _g = mineralGroup.G;
      _b = mineralGroup.B;
      MineralColorResolver = mineralColorResolver;
      IsColourSet = true;
    }

    public void SetColour(LegendMineral legendMineral, Func<IMineralColorResolver> mineralColorResolver)
    {
      ShortCode = legendMineral.Name;
      Title = legendMineral.Name;
      if (Name.Trim() == "") Name = Title;
      // RGB is read as three comma-separated integers, so "12,200,7" gives 12, 200 and 7.
      // int.Parse throws on a non-numeric part, and fewer than three parts throws an index
      // exception.
      var rgb = legendMineral.RGB.Split(',');
      _r = int.Parse(rgb[0]);
      _g = int.Parse(rgb[1]);
      _b = int.Parse(rgb[2]);
      MineralColorResolver = mineralColorResolver;
      IsColourSet = true;
    }

    /// <summary>
    /// Sets only the colour and the resolver, leaving Title and ShortCode as they were.
    /// </summary>
    public void SetColour(IHaveColour colour, Func<IMineralColorResolver> mineralColorResolver)
    {

      _r = colour.R;
      _g = colour.G;
      _b = colour.B;
      MineralColorResolver = mineralColorResolver;
      IsColourSet = true;
    }


    private int _r, _g, _b;
    private string _title;
    /// <summary>
    /// Both come from SelectedValue, so each read may rebuild the view for the currently selected
    /// workspace.
    /// </summary>
    public IList<KeyValuePair<double, double>> ItemsGapsAsNaN { get { return SelectedValue.ItemsGapsAsNaN; } }
    public IList<RangeReportPoint> ChipReportItems { get { return SelectedValue.ChipReportItems; } }
    public string SensorTitle { get; set; }
    public string ReportName { get; set; }
    /// <summary>
    /// The depth interval the series is loaded at; null until one is known.
    /// </summary>
    public int? DepthInterval { get; set; }
    /// <summary>
    /// Uses the selected view, so a range stored on the workspace for this series overrides the
    /// padded data range.
    /// </summary>
    public SeriesRange CalculateRange()
    {
      return SelectedValue.CalculateRange();
    }

    public SeriesRange CalculateAbsoluteRange()
    {
      var result = SelectedValue.CalculateAbsoluteRange();
      // Both calculations scan the same raw values with the same filter, so when the absolute
      // range is null, the fallback only returns something if the workspace holds a range for this
      // series.
      if (result == null)
      {
        result = SelectedValue.CalculateRange();
      }

      return result;
    }


    /// <summary>
    /// Changes the lists without stamping _lastUpdate or resetting _total, so views already built
    /// keep their old arrays until the next mutation or range change.
    /// </summary>
    internal void Build()
    {
      ApplyGapsToValues();
      ApplyGapsToChipItems();
    }

    private void ApplyGapsToChipItems()
    {
      if (_chipReportValues == null || _chipReportValues.Count < 2)
        return;

      // If the interval comes back as 0, MaxValue makes every spacing test pass, so no gap markers
      // are inserted.
      var uniformInterval = StatisticalAnalysis.GetUniformInterval(_chipReportValues);
      if (uniformInterval == 0)
        uniformInterval = double.MaxValue;

      for (var i = 0; i < _chipReportValues.Count - 1; i++)
      {
        var item = _chipReportValues[i];
        var nextItem = _chipReportValues[i + 1];
        // Pairs missing the bounds being compared, or with either value already NaN, are left
        // alone; this also steps over markers just inserted.
        if (!nextItem.FromDepth.HasValue || !item.ToDepth.HasValue || double.IsNaN(item.Value) || double.IsNaN(nextItem.Value)) continue;

        // The -9999 sentinel is set to NaN on the item in place of a gap test.
        if (item.Value == DefaultNullSeriesValueIndicator)
        {
          item.Value = double.NaN;
          continue;
        }

        // A gap is inserted when the space between this point's ToDepth and the next point's
        // FromDepth exceeds 70% of the uniform interval. Example: with interval 1, ToDepth 10 and
        // next FromDepth 12, 2 > 0.7, so a NaN point at depth 11 spanning 10 to 12 is inserted.
        if (nextItem.FromDepth.Value - item.ToDepth.Value <= uniformInterval * 0.7) continue;

        // Advancing i puts the inserted marker at i, so the next pass pairs it with nextItem and
        // skips it because its value is NaN.
        i++;
        _chipReportValues.Insert(i,
          new RangeReportPoint((nextItem.FromDepth.Value + item.ToDepth.Value) / 2.0, double.NaN, item.ToDepth, nextItem.FromDepth));
      }
    }

    private void ApplyGapsToValues()
    {
      // A single point passes this test, but the loop body never runs.
      if (_values == null || _values.Count == 0) return;

      var uniformInterval = StatisticalAnalysis.GetUniformInterval(_values);
      if (uniformInterval == 0)
        uniformInterval = double.MaxValue;
      for (var i = 0; i < _values.Count - 1; i++)
      {
        var item = _values[i];
        var nextItem = _values[i + 1];
        if (double.IsNaN(item.Value) || double.IsNaN(nextItem.Value)) continue;

        if (item.Value == DefaultNullSeriesValueIndicator)
        {
          _values[i] = new KeyValuePair<double, double>(item.Key, double.NaN);
          continue;
        }

        // Points farther apart than 1.5 uniform intervals get a NaN marker at their midpoint.
        // Example: with interval 0.5, depths 10 and 11 differ by 1 > 0.75, so (10.5, NaN) is
        // inserted; depths 10 and 10.5 are left alone.
        if (nextItem.Key - item.Key <= uniformInterval * 1.5) continue;

        i++;
        _values.Insert(i,
          new KeyValuePair<double, double>((nextItem.Key + item.Key) / 2.0, double.NaN));
      }
    }

    /// <summary>
    /// Per-workspace view over the parent's lists. It holds references to them rather than copies,
    /// and caches the down-sampled arrays and ranges built from them until UpdateValues sees a new
    /// stamp or range.
    /// </summary>
    protected class DepthSeriesValues
    {
      private List<KeyValuePair<double, double>> _valuesOriginal;
      private readonly List<RangeReportPoint> _chipReportPointsOriginal;
      private readonly WorkspaceDTO _workspace;
      private readonly string _lowercasedKey;
      private readonly bool _zeroIsNull;
      private readonly double _nullValue;


      public DepthSeriesValues(List<KeyValuePair<double, double>> values, List<RangeReportPoint> chipReportPointsOriginal, string seriesName, WorkspaceDTO workspace, bool zeroIsNull, double nullValue)
      {
        _valuesOriginal = values;
        _workspace = workspace;
        _lowercasedKey = seriesName.ToLowerInvariant();
        _zeroIsNull = zeroIsNull;
        _nullValue = nullValue;
        _chipReportPointsOriginal = chipReportPointsOriginal;
      }

      private SeriesRange _calculatedRange;
      private bool _rangeCalculated;

      private SeriesRange _invertedCalculatedRange;
      private bool _invertedRangeCalculated;

      private SeriesRange _absoluteRange;
      private bool _absoluteRangeCalculated;

      private SeriesRange _workspaceRange = null;
      private int _maxItems;
      private IList<KeyValuePair<double, double>> _items;
      private IList<KeyValuePair<double, double>> _itemsGapsAsNaN;
      private IList<RangeReportPoint> _chipReportItems;
      private DateTime _lastUpdate = DateTime.MinValue;

      public int MaxItems
      {
        get { return _maxItems; }
        set { _maxItems = value; }
      }

      private IEnumerable<KeyValuePair<double, double>> _values
      {
        get
        {
          // Applies the workspace's range for this series lazily on each enumeration; with no
          // workspace, no entry or no range, the raw list is returned.
          if (_workspace != null && _lowercasedKey != null)
          {
            WorkspaceSeriesContainer workspaceSeriesContainer = null;
            if (_workspace.Series?.TryGetValue(_lowercasedKey, out workspaceSeriesContainer) ?? false)
            {
              var range = workspaceSeriesContainer.Range;
              if (range != null)
              {
                // IsExcluded keeps only values inside From..To and drops the rest. NaN,
                // null-valued and zero-as-null points always survive, so gap detection still sees
                // them.
                if (range.IsExcluded)
                {
                  return _valuesOriginal.Where(x => (x.Value >= range.From && x.Value <= range.To) || double.IsNaN(x.Value) || x.Value == _nullValue || (x.Value == 0 && _zeroIsNull));
                }
                else
                {
                  // Otherwise every point survives: missing readings become NaN and out-of-range
                  // values are clamped. With From 0 and To 100, a value of 130 becomes 100 and -5
                  // becomes 0.
                  return _valuesOriginal.Select(x =>
                  {
                    if (double.IsNaN(x.Value) || x.Value == _nullValue || (x.Value == 0 && _zeroIsNull))
                    {
                      return new KeyValuePair<double, double>(x.Key, double.NaN);
                    }
                    else if (x.Value < range.From || x.Value > range.To)
                    {
                      var adjustedValue = x.Value < range.From ? range.From : (x.Value > range.To ? range.To : x.Value);
                      return new KeyValuePair<double, double>(x.Key, adjustedValue);
                    }
                    else
                    {
                      return x;
                    }

                  });


                }

              }
            }
          }
          return _valuesOriginal;
        }
      }

      private IEnumerable<RangeReportPoint> _chipReportValues
      {
        get
        {
          // Same filtering and clamping as _values, applied to range points, with their depth
          // bounds kept.
          if (_workspace != null && _lowercasedKey != null)
          {
            WorkspaceSeriesContainer workspaceSeriesContainer = null;
            if (_workspace.Series?.TryGetValue(_lowercasedKey, out workspaceSeriesContainer) ?? false)
            {
              var range = workspaceSeriesContainer.Range;
              if (range != null)
              {
                if (range.IsExcluded)
                {
                  return _chipReportPointsOriginal.Where(x => (x.Value >= range.From && x.Value <= range.To) || double.IsNaN(x.Value) || x.Value == _nullValue || (x.Value == 0 && _zeroIsNull));
                }
                else
                {
                  return _chipReportPointsOriginal.Select(x =>
                  {
                    if (double.IsNaN(x.Value) || x.Value == _nullValue || (x.Value == 0 && _zeroIsNull))
                    {
                      return new RangeReportPoint(x.Depth, double.NaN, x.FromDepth, x.ToDepth);
                    }
                    else if (x.Value < range.From || x.Value > range.To)
                    {
                      var adjustedValue = x.Value < range.From ? range.From : (x.Value > range.To ? range.To : x.Value);
                      return new RangeReportPoint(x.Depth, adjustedValue, x.FromDepth, x.ToDepth);
                    }
                    else
                    {
                      return x;
                    }

                  });


                }

              }
            }
          }
          return _chipReportPointsOriginal;
        }
      }

      public void UpdateValues(DateTime lastUpdate)
      {
        WorkspaceSeriesContainer workspaceSeriesContainer = null;
        SeriesRange workspaceSeriesRange = null;
        if (_workspace != null)
        {
          if (_workspace.Series?.TryGetValue(_lowercasedKey, out workspaceSeriesContainer) ?? false)
          {
            workspaceSeriesRange = workspaceSeriesContainer.Range;
          }
        }

        // Skips the rebuild only when no mutation happened since the last build and the
        // workspace's range matches the copy kept from then.
        if (_lastUpdate == lastUpdate && _workspaceRange.IsSame(workspaceSeriesRange))
        {
          return;
        }

        _lastUpdate = lastUpdate;
        // The copy stored here is what IsSame compares against on the next call.
        _workspaceRange = workspaceSeriesRange?.CloneJson();
        _rangeCalculated = false;
        _invertedRangeCalculated = false;
        _calculatedRange = null;
        _absoluteRange = null;
        _absoluteRangeCalculated = false;

        // ToArray materialises each sequence once, so readers get fixed snapshots rather than
        // re-running the filters and down-sampling.
        _itemsGapsAsNaN = GetItemsGapsAsNaN().ToArray();
        _items = GetItems().ToArray();
        _chipReportItems = GetChipReportItems().ToArray();
      }

      public IList<KeyValuePair<double, double>> ItemsGapsAsNaN { get { return _itemsGapsAsNaN; } }

      public IList<RangeReportPoint> ChipReportItems { get { return _chipReportItems; } }

      public IEnumerable<KeyValuePair<double, double>> GetItems()
      {
        // Within budget, points pass through with only the -9999 sentinel replaced by 0; other
        // null values and zeros pass unchanged.
        if (_values.Count() <= _maxItems)
        {
          foreach (var rangeReportPoint in _values)
          {
            if (rangeReportPoint.Value == DefaultNullSeriesValueIndicator)
            {
              yield return new KeyValuePair<double, double>(rangeReportPoint.Key, 0);
              continue;
            }
            yield return rangeReportPoint;
          }

          yield break;
        }

        // Bucket size, counted over all points including gaps. For example, 2500 points with a
        // budget of 1000 gives 2500 / 1000 + 1 = 3, so every three non-gap points become one point
        // holding their mean, at the smallest depth in the bucket.
        var skip = _values.Count() / _maxItems;
        skip++;
        var count = 0d;
        var sum = 0d;
        var minKey = double.MaxValue;
        double? gapKey = null;
        var wasAGap = false;
        foreach (var keyValuePair in _values)
        {
          // A gap flushes any partial bucket, then emits a 0 marker at the gap's depth.
          // Consecutive gaps after the first only remember their depth, so a run of gaps yields
          // markers at its first and last depth. With bucket 3: values 2, 4, 6 at depths 1-3 give
          // (1, 4); gaps at 4, 5 and 6 give (4, 0), then (6, 0) when the real point at 7 arrives.
          if (IsGap(keyValuePair, _zeroIsNull, _nullValue))
          {
            if (count > 0)
            {
              wasAGap = true;
              var value = sum / count;
              yield return new KeyValuePair<double, double>(minKey, value);
              yield return new KeyValuePair<double, double>(keyValuePair.Key, 0);
            }
            else if (!wasAGap)
            {
              wasAGap = true;
              yield return new KeyValuePair<double, double>(keyValuePair.Key, 0);
            }
            else
            {
              gapKey = keyValuePair.Key;
            }

            minKey = double.MaxValue;
            sum = 0;
            count = 0;
          }
          else
          {
            wasAGap = false;
            if (gapKey != null)
            {
              yield return new KeyValuePair<double, double>((double)gapKey, 0);
              gapKey = null;
            }
            if (minKey > keyValuePair.Key) minKey = keyValuePair.Key;
            sum += keyValuePair.Value;
            count = count + 1;
            if (count >= skip)

            {
              var value = sum / count;

              yield return new KeyValuePair<double, double>(minKey, value);

              minKey = double.MaxValue;
              sum = 0;
              count = 0;
            }
          }
        }

        // A trailing partial bucket is averaged like a full one.
        if (count > 0)
        {
          var value = sum / count;
          yield return new KeyValuePair<double, double>(minKey, value);
        }
        else if (minKey != double.MaxValue)
        {
          yield return new KeyValuePair<double, double>(minKey, sum);
        }
      }


      /// <summary>
      /// Range points are not down-sampled; only the -9999 sentinel and, when zero means null,
      /// zeros become NaN copies.
      /// </summary>
      private IEnumerable<RangeReportPoint> GetChipReportItems()
      {
        foreach (var rangeReportPoint in _chipReportValues)
        {
          if (rangeReportPoint.Value.IsEqual(DefaultNullSeriesValueIndicator) ||
              (_zeroIsNull && rangeReportPoint.Value.IsEqual(0D)))
          {
            yield return new RangeReportPoint(rangeReportPoint.Depth, double.NaN, rangeReportPoint.FromDepth,
              rangeReportPoint.ToDepth);
            continue;
          }
          yield return rangeReportPoint;
        }
      }

      /// <summary>
      /// Same walk as GetItems, but every gap marker and the replaced sentinel carry NaN instead of
      /// 0.
      /// </summary>
      public IEnumerable<KeyValuePair<double, double>> GetItemsGapsAsNaN()
      {
        if (_values.Count() <= _maxItems)
        {
          foreach (var rangeReportPoint in _values)
          {
            if (rangeReportPoint.Value == DefaultNullSeriesValueIndicator)
            {
              yield return new KeyValuePair<double, double>(rangeReportPoint.Key, double.NaN);
              continue;
            }
            yield return rangeReportPoint;
          }

          yield break;
        }

        var skip = _values.Count() / _maxItems;
        skip++;
        var count = 0d;
        var sum = 0d;
        var minKey = double.MaxValue;
        double? gapKey = null;
        var wasAGap = false;
        foreach (var keyValuePair in _values)
        {
          if (IsGap(keyValuePair, _zeroIsNull, _nullValue))
          {
            if (count > 0)
            {
              wasAGap = true;
              var value = sum / count;
              yield return new KeyValuePair<double, double>(minKey, value);
              yield return new KeyValuePair<double, double>(keyValuePair.Key, double.NaN);
            }
            else if (!wasAGap)
            {
              wasAGap = true;
              yield return new KeyValuePair<double, double>(keyValuePair.Key, double.NaN);
            }
            else
            {
              gapKey = keyValuePair.Key;
            }

            minKey = double.MaxValue;
            sum = 0;
            count = 0;
          }
          else
          {
            wasAGap = false;
            if (gapKey != null)
            {
              yield return new KeyValuePair<double, double>((double)gapKey, double.NaN);
              gapKey = null;
            }
            if (minKey > keyValuePair.Key) minKey = keyValuePair.Key;
            sum += keyValuePair.Value;
            count = count + 1;
            if (count >= skip)
            {
              var value = sum / count;
              yield return new KeyValuePair<double, double>(minKey, value);

              minKey = double.MaxValue;
              sum = 0;
              count = 0;
            }
          }
        }

        if (count > 0)
        {
          var value = sum / count;
          yield return new KeyValuePair<double, double>(minKey, value);
        }
        else if (minKey != double.MaxValue)
        {
          yield return new KeyValuePair<double, double>(minKey, sum);
        }
      }

      public SeriesRange CalculateRange()
      {
        // A range stored on the workspace for this series takes precedence over anything computed.
        if (_workspaceRange != null)
        {
          return _workspaceRange;
        }

        // A null result is not cached, so an empty series is rescanned on each call.
        if (_rangeCalculated && _calculatedRange != null)
        {
          return _calculatedRange;
        }


        _rangeCalculated = true;
        var foundGaps = false;
        var vals = new List<double>();
        // Scans the raw, unfiltered values, not the workspace-clipped ones.
        foreach (var value in _valuesOriginal)
        {
          if (double.IsNaN(value.Value))
          {
            foundGaps = true;
          }
          else
          {
            vals.Add(value.Value);
          }
        }

        if (vals.Count == 0)
        {
          _calculatedRange = null;
          return null;
        }

        // The lower cut-off is the smallest value if negative, else 0; when NaN gaps exist and the
        // cut-off is 0, it drops to -1. Only values strictly above it count, so with no gaps zeros
        // are excluded, and a negative minimum such as a -9999 sentinel is itself excluded.
        var min = Math.Min(vals.Min(), 0);
        if (foundGaps && min == 0) min = -1;
        var absMin = double.MaxValue;
        var max = double.MinValue;
        foreach (var val in vals)
        {
          if (val > min)
          {
            if (val < absMin)
              absMin = val;
            if (val > max)
              max = val;
          }
        }

        if (max == double.MinValue && absMin == double.MaxValue)
        {
          _calculatedRange = null;
          return null;
        }
        // A flat series is widened by 10% of its value each way, or by 1 if the value is 0.
        if (absMin == max)
        {
          var delta = Math.Abs(absMin) * 0.1;
          if (delta == 0)
            delta = 1;
          absMin -= delta;
          max += delta;
        }
        else
        {
          // Otherwise max gains 10% of the spread, and the bottom loses 10% of the spread, or only
          // 10% of itself when that would cross zero. Example: 20 and 40 give 18 to 42; 5 and 40
          // give 4.5 to 43.5.
          var diff = max - absMin;
          if (absMin - diff < 0)
          {
            absMin -= absMin * 0.1;
          }
          else
          {
            absMin -= diff * 0.1;
          }
          max += diff * 0.1;
        }

        // From never goes below 0.
        absMin = Math.Max(absMin, 0);

        _calculatedRange = new SeriesRange
        {
          From = absMin,
          To = max
        };
        return _calculatedRange;
      }

      /// <summary>
      /// Same selection of values as CalculateRange, but with no padding, clamping or workspace
      /// override; for example, 0, 5 and 40 with no gaps give 5 to 40.
      /// </summary>
      public SeriesRange CalculateAbsoluteRange()
      {
        if (_absoluteRangeCalculated && _absoluteRange != null)
        {
          return _absoluteRange;
        }

        _absoluteRangeCalculated = true;
        var foundGaps = false;
        var vals = new List<double>();
        foreach (var value in _valuesOriginal)
        {
          if (double.IsNaN(value.Value))
          {
            foundGaps = true;
          }
          else
          {
            vals.Add(value.Value);
          }
        }

        if (vals.Count == 0)
        {
          _absoluteRange = null;
          return null;
        }

        var min = Math.Min(vals.Min(), 0);
        if (foundGaps && min == 0) min = -1;
        var absMin = double.MaxValue;
        var max = double.MinValue;
        foreach (var val in vals)
        {
          if (val > min)
          {
            if (val < absMin)
              absMin = val;
            if (val > max)
              max = val;
          }
        }

        if (max == double.MinValue && absMin == double.MaxValue)
        {
          _absoluteRange = null;
          return null;
        }

        _absoluteRange = new SeriesRange
        {
          From = absMin,
          To = max
        };
        return _absoluteRange;
      }
    }
  }
}
