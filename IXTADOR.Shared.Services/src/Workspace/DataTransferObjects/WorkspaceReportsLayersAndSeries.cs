/*
 * Workspace data transfer objects for reports, layers, boundary views and series, plus the
 * comparisons used to tell whether a workspace has changed. WorkspaceDTOExtensions.IsSame first
 * compares scalar fields and collection counts, then checks layers, graphs, series entries, core
 * logs and boundary reports item by item. Graph items are handed to WorkspaceReport.IsSame, which
 * in turn relies on Settings.DidPropertyChange. The series types form a chain (WorkspaceSeries,
 * WorkspaceSeriesExtended, WorkspaceSeriesContainer) in which Copy and Equals are overridden at
 * each level, and Equals demands an exact runtime type match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using IXTADOR.Shared.Services.General.Extensions;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Workspace.DataTransferObjects
{
  public static class WorkspaceDTOExtensions
  {
    /// <summary>
    /// Tells if two workspace DTOs are the same
    /// </summary>
    public static bool IsSame(this WorkspaceDTO self, WorkspaceDTO other)
    {
      // Reference equality short-circuits here, and that includes the case where both sides are
      // null.
      if (self == other)
        return true;

      // if one is null - check if the other is just a default workspace
      if (self == null)
      {
        // Here other is non-null, and it counts as the same as null only if its id is blank and
        // all four lists exist and are empty. A null list makes `?.Count == 0` compare null with
        // 0, which is false.
        if (
          string.IsNullOrWhiteSpace(other._id)
          && other.Graphs?.Count == 0
          && other.Layers?.Count == 0
          && other.BoundaryDataReports?.Count == 0
          && other.CoreLogs?.Count == 0
        )
          return true;
        else
          return false;
      }

      if (other == null)
      {
        // Mirror of the branch above for a null other, with the same requirement that the lists be
        // present and empty.
        if (
          string.IsNullOrWhiteSpace(self._id)
          && self.Graphs?.Count == 0
          && self.BoundaryDataReports?.Count == 0
          && self.CoreLogs?.Count == 0
          && self.Layers?.Count == 0
        )
          return true;
        else
          return false;
      }

      // Cheap checks run first. Counts treat a null list and an empty list alike, since null
      // becomes 0. CrossReport is compared by UniqueId only. A null self.Options is replaced with
      // a fresh default instance so the extension call has a receiver.
      if (
        self._id != other._id ||
        self.ProjectId != other.ProjectId ||
        self.Title != other.Title ||
        self.Description != other.Description ||
        self.IsDefault != other.IsDefault ||
        (self.Layers?.Count ?? 0) != (other.Layers?.Count ?? 0) ||
        (self.Graphs?.Count ?? 0) != (other.Graphs?.Count ?? 0) ||
        ( (self.Series?.Count ?? 0) != (other.Series?.Count ?? 0) ) ||
        (self.CoreLogs?.Count ?? 0) != (other.CoreLogs?.Count ?? 0) ||
        (self.BoundaryDataReports?.Count ?? 0) != (other.BoundaryDataReports?.Count ?? 0) ||
        (self.CrossReport?.UniqueId != other.CrossReport?.UniqueId) ||
        !(self.Options ?? new WorkspaceOptionsDTO()).IsSame(other.Options)
      )
        return false;

      // Equal counts were already established, so this one-directional scan only looks for a
      // matching layer in other for each layer in self.
      if (self.Layers != null && other.Layers != null)
      {
        // check if layer.Visible or SortOrder have changed

        foreach (var layer in self.Layers)
        {
          // A match needs the same UniqueId, Visible and Order. For example, a layer at Order 2 in
          // self against the same UniqueId at Order 3 in other has no match, so the workspaces
          // differ.
          if (!other.Layers.Any(x => x.Visible == layer.Visible && x.UniqueId == layer.UniqueId && x.Order == layer.Order))
            return false;
        }
      }

      if (self.Graphs != null && other.Graphs != null)
      {
        // check if graph.Visible or SortOrder have changed
        foreach (var report in self.Graphs)
        {
          // The lookup requires UniqueId, Interval and SelectedSeries to all agree. When nothing
          // matches, graph is null and report.IsSame(null) returns false.
          var graph = other.Graphs.FirstOrDefault(x => x.UniqueId == report.UniqueId && x.Interval == report.Interval && x.SelectedSeries == report.SelectedSeries);
          if (!report.IsSame(graph))
            return false;
        }
      }

      if(self.Series != null && other.Series != null)
      {
        // Every key in self must exist in other with equal Title, Description and Range bounds.
        // Range.IsExcluded takes no part here. If both Ranges are null, the lifted nulls compare
        // equal. If only one is null, null against 0.0 is unequal.
        foreach (var key in self.Series.Keys)
        {
          var a = self.Series[key];
          
          if (other.Series.ContainsKey(key))
          {
            var b = other.Series[key];
            if (a.Title == b.Title &&
              a.Description == b.Description &&
              a.Range?.From == b.Range?.From &&
              a.Range?.To == b.Range?.To)
              continue; //skip to next series
          }

          //if Series does not contain the key, or the values not equal, return false
          return false;
        }
      }

      if (self.CoreLogs != null && other.CoreLogs != null)
      {
        foreach (var log in self.CoreLogs)
        {
          // Core logs are matched by name only.
          if (!other.CoreLogs.Any(x => x.CoreLogName == log.CoreLogName))
            return false;
        }
      }

      if (self.BoundaryDataReports != null && other.BoundaryDataReports != null)
      {
        foreach (var log in self.BoundaryDataReports)
        {
          // Boundary reports are matched by UniqueId only.
          if (!other.BoundaryDataReports.Any(x => x.UniqueId == log.UniqueId))
            return false;
        }
      }
      // Wherever one side's list was null, the per-item pass was skipped, and only the count check
      // (null counted as 0) applied.
      return true;
    }
  }

  /// <summary>
  /// Numeric start and end of a series range, plus a flag that keeps it out of reports.
  /// </summary>
  public class SeriesRange
  {
    /// <summary>
    /// Start of range
    /// </summary>
    public double From { get; set; }
    /// <summary>
    /// End of range
    /// </summary>
    public double To { get; set; }
    /// <summary>
    /// Wether to include in report or not
    /// </summary>
    public bool IsExcluded { get; set; }

    /// <summary>
    /// An exact type match is required, so an instance of a derived type is never equal. The
    /// doubles are compared with ==, so a NaN bound never equals itself.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == null || this.GetType() != obj.GetType())
        return false;
      // No == operator is defined, so this is a reference check.
      if (this == obj)
        return true;
      SeriesRange other = (SeriesRange)obj;
      return this.From == other.From && this.To == other.To && this.IsExcluded == other.IsExcluded;
    }
  }

  public static class SeriesRangeExtensions
  {
    /// <summary>
    /// Compares two SeriesRanges for equality
    /// </summary>
    public static bool IsSame(this SeriesRange self, SeriesRange other)
    {
      if (self == other)
        return true;
      if (self == null || other == null)
        return false;
      return self.From == other.From && self.To == other.To && self.IsExcluded == other.IsExcluded;
    }
  }

  /// <summary>
  /// Represents a Workspace Report
  /// </summary>
  public class WorkspaceReport : IWorkspaceReportBase
  {
    /// <summary>
    /// Only these five identity values come through the constructor. Everything else starts from
    /// the property initializers.
    /// </summary>
    public WorkspaceReport(string uniqueId, string fileTypeId, Sensor sensor, double? interval, Report.ReportType reportType)
    {
      UniqueId = uniqueId;
      FileTypeId = fileTypeId;
      Sensor = sensor;
      Interval = interval;
      ReportType = reportType;
    }
    public Report.ReportType ReportType { get; set; }
    public string UniqueId { get; set; }
    public string FileTypeId { get; set; }
    public Sensor Sensor { get; set; }
    public double? Interval { get; set; }
    /// <summary>
    /// SelectedSeries also serves as a lookup key when WorkspaceDTOExtensions.IsSame pairs graphs.
    /// </summary>
    public string SelectedSeries { get; set; }
    public bool OverrideLegend { get; set; }
    public bool OverrideLegendValue { get; set; }
    /// <summary>
    /// Indicates to use unique colour for each series (instead of the stock colour).
    /// DEPRECATED: This property was moved to Settings.OverrideGraphColours.
    /// </summary>
    [Obsolete("UseUniqueColours is deprecated, use Settings.OverrideGraphColours")]
    public bool UseUniqueColours { get; set; }
    public int Order { get; set; }
    /// <summary>
    /// Indicates graph or table visibility
    /// </summary>
    public bool? IsVisible { get; set; } = true;
    /// <summary>
    /// IsSame reads Count on these sets and on the other report's sets directly, so both reports
    /// must keep them non-null.
    /// </summary>
    public HashSet<string> VisibleSeries { get; set; } = new HashSet<string>();
    public HashSet<string> HiddenSeries { get; set; } = new HashSet<string>();
    public string Title { get; set; }

    public string ReportDescription { get; set; }

    /// <summary>
    /// Compared with SequenceEqual in IsSame, so the order of entries matters.
    /// </summary>
    public List<Report.Settings.CategorizationSettings> CategorizationSettings { get; set; } = new List<Report.Settings.CategorizationSettings>();

    /// <summary>
    /// IsSame calls DidPropertyChange on this instance's Settings, so it must not be null there.
    /// </summary>
    public WorkspaceReportSettings Settings { get; set; } = new WorkspaceReportSettings();

    /// <summary>
    /// The series sets and the categorization list are new containers, though the list elements are
    /// shared. Settings goes through InterfaceExtensions.CloneJson instead of being shared, so
    /// editing the copy's settings leaves the source alone.
    /// </summary>
    public WorkspaceReport Copy()
    {
      return new WorkspaceReport(UniqueId, FileTypeId, Sensor, Interval, ReportType)
      {
        Title = Title,
        SelectedSeries = SelectedSeries,
        OverrideLegend = OverrideLegend,
        OverrideLegendValue = OverrideLegendValue,
        UseUniqueColours = UseUniqueColours,
        Order = Order,
        IsVisible = IsVisible,
        VisibleSeries = new HashSet<string>(VisibleSeries),
        HiddenSeries = new HashSet<string>(HiddenSeries),
        ReportDescription = ReportDescription,
        Settings = Services.General.Extensions.InterfaceExtensions.CloneJson(Settings),
        CategorizationSettings = new List<Report.Settings.CategorizationSettings>(CategorizationSettings),
      };
    }

    /// <summary>
    /// Tells if two reports are the same
    /// </summary>
    public bool IsSame(WorkspaceReport other)
    {
      if (this == other)
        return true;

      // if other is null return false
      if (other == null)
        return false;

      // ReportType, FileTypeId and Sensor play no part in this check. Matching counts plus full
      // containment gives set equality, so {a,b} and {b,a} are the same. The categorization lists
      // count as equal only if they are the same reference or both are non-null with equal
      // elements in order.
      if (
        UniqueId == other.UniqueId &&
        Interval == other.Interval &&
        SelectedSeries == other.SelectedSeries &&
        OverrideLegend == other.OverrideLegend &&
        OverrideLegendValue == other.OverrideLegendValue &&
        UseUniqueColours == other.UseUniqueColours &&
        IsVisible == other.IsVisible &&
        Order == other.Order &&
        Title == other.Title &&
        ReportDescription == other.ReportDescription &&
        VisibleSeries.Count == other.VisibleSeries.Count &&
        VisibleSeries.All(x => other.VisibleSeries.Contains(x)) &&
        HiddenSeries.Count == other.HiddenSeries.Count &&
        HiddenSeries.All(x => other.HiddenSeries.Contains(x)) &&
        !Settings.DidPropertyChange(other.Settings) &&
        (ReferenceEquals(CategorizationSettings, other.CategorizationSettings) || (CategorizationSettings != null && other.CategorizationSettings != null && CategorizationSettings.SequenceEqual(other.CategorizationSettings))) &&
        true //added this so order when comparing doesn't matter
      )
        return true;

      return false;
    }


  }

  /// <summary>
  /// Display options for a report. FillReport defaults to true and BubbleSize to 100, so a freshly
  /// built instance is not all zeros.
  /// </summary>
  public class WorkspaceReportSettings
  {
    public Report.ReportDisplayType? GraphType { get; set; }
    public LinkedReportIdentifier LinkedReport { get; set; }
    public bool ShowStatistics { get; set; }
    public bool ShowVerticalLines { get; set; }
    /// <summary>
    /// Indicates to fill report area below a graph
    /// </summary>
    public bool FillReport { get; set; } = true;
    public bool ShowRangeHeatmap { get; set; }
    public bool OverrideGraphColours { get; set; }
    /// <summary>
    /// Starts as an instance rather than null, so callers can read ColorPalette without a null
    /// check.
    /// </summary>
    public OverrideGraphColorsSettings OverrideGraphColorsSettings { get; set; } = new OverrideGraphColorsSettings();
    public int BubbleSize { get; set; } = 100;
    /// <summary>
    /// Indicates to normalize report
    /// </summary>
    public bool Normalize { get; set; }
    /// <summary>
    /// Indicates to heatmap report
    /// </summary>
    public bool Heatmap { get; set; }
  }

  public class OverrideGraphColorsSettings
  {
    /// <summary>
    /// Name of the colorPalette used for this report
    /// </summary>
    public string ColorPalette { get; set; }

    /// <summary>
    /// Equality rests on ColorPalette alone. The `as` cast also accepts derived instances.
    /// </summary>
    public override bool Equals(object obj)
    {
      var ogcs = obj as OverrideGraphColorsSettings;
      if (ogcs == null)
        return false;

      return this.ColorPalette == ogcs.ColorPalette;
    }
  }

  /// <summary>
  /// Colour scale settings: a palette name and a list of percentile stops.
  /// </summary>
  public class ReportColorSliderSettings
  {
    /// <summary>
    /// Holds list of percentiles
    /// </summary>
    public List<ColorItemSetting> Percentiles { get; set; } = new List<ColorItemSetting>();

    /// <summary>
    /// Name of the colorPalette
    /// </summary>
    public string ColorPalette { get; set; }
  }
  /// <summary>
  /// One stop on that scale, with its own Order and an optional custom title.
  /// </summary>
  public class ColorItemSetting
  {
    public double Percentile { get; set; }

    public General.Colour.HaveColour Color { get; set; }

    public string Title { get; set; }
    
    public bool HasCustomTitle { get; set; }

    public int Order { get; set; }
  }
  /// <summary>
  /// Holds information needed to link one report to another
  /// </summary>
  public class LinkedReportIdentifier
  {
    /// <summary>
    /// Holds instance id of the report that current report is linked to
    /// </summary>
    public string InstanceId { get; set; }
    /// <summary>
    /// Holds name of the report that current report is linked to
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Equality requires both InstanceId and Name to match.
    /// </summary>
    public override bool Equals(object obj)
    {
      var lri = obj as LinkedReportIdentifier;
      if (lri == null)
        return false;

      return this.InstanceId == lri.InstanceId && this.Name == lri.Name;
    }

    /// <summary>
    /// Hashes the same two fields that Equals compares, so equal identifiers hash alike.
    /// </summary>
    public override int GetHashCode()
    {
      return Services.General.HashCode.Combine(
          InstanceId, Name
      );
    }
  }

  /// <summary>
  /// Settings for one boundary data overlay, identified by provider, sensor and provider
  /// properties.
  /// </summary>
  public class BoundaryViewConfig
  {
    [JsonIgnore]
    public string UniqueId => $"{ProviderId}_{ProviderType}_{Sensor}_{PropsUniqueIdString}";
    public BoundaryDataProviders ProviderType { get; set; }
    public string ProviderId { get; set; }
    public double Opacity { get; set; } = 0.50;
    public Dictionary<string, object> ProviderProps { get; set; } = new Dictionary<string, object>();
    [JsonIgnore]
    private string PropsUniqueIdString => ProviderProps == null ? "" : string.Join("_", ProviderProps.Select(x => $"{x.Key}_{x.Value}"));
    public Sensor? Sensor { get; set; }

    public string Title { get; set; }

    /// <summary>
    /// The default of T comes back when the dictionary is null, the key is missing, or the stored
    /// value is not already a T. No conversion takes place: a boxed long 5 requested as int yields
    /// 0.
    /// </summary>
    public T GetProp<T>(string key)
    {
      if (ProviderProps == null)
        return default(T);

      if (!ProviderProps.ContainsKey(key))
        return default(T);

      var x = ProviderProps[key];

      if (x is T a)
        return a;

      return default(T);
    }

    /// <summary>
    /// Only ProviderType, ProviderId and Sensor are compared. Opacity, Title and ProviderProps are
    /// ignored, so two configs whose UniqueId strings differ can still count as the same.
    /// </summary>
    public bool IsSame(BoundaryViewConfig config) {
      if (config == null)
        return false;
      if (config.ProviderType == ProviderType && config.ProviderId == ProviderId && config.Sensor == this.Sensor)
        return true;
      return false;
    }
  }
  /// <summary>
  /// Represents a layer with a jpeg overlay displayed along with gFusion's gis visualization
  /// </summary>
  public class WorkspaceLayer
  {
    /// <summary>
    /// Combines the product id with the numeric value of the sensor, for example "abc_3", which is
    /// the key layer matching uses.
    /// </summary>
    public string UniqueId => $"{ProductId}_{(int)Sensor}";
    public Sensor Sensor { get; set; }
    public string ProductId { get; set; }
    public string HdProductId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public bool Visible { get; set; } = true;
    public double Opacity { get; set; } = 0.50;
    public int Order { get; set; }
    /// <summary>
    /// Builds a new layer from this one's field values.
    /// </summary>
    public WorkspaceLayer Copy()
    {
      return new WorkspaceLayer()
      {
        Sensor = Sensor,
        ProductId = ProductId,
        Title = Title,
        Description = Description,
        Order = Order,
        Visible = Visible,
        Opacity = Opacity,
      };
    }
  }

  /// <summary>
  /// Series-level title, description and range, compared by value through Equals.
  /// </summary>
  public class WorkspaceSeries
  {
    /// <summary>
    /// Workspace (or sensor/experiment) level title/tag
    /// </summary>
    public string Title { get; set; }
    /// <summary>
    /// Workspace level description
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Workspace level start and end range for reports
    /// </summary>
    public SeriesRange Range { get; set; }
    
    /// <summary>
    /// Range is carried over by reference, so the copy and the source share one SeriesRange object.
    /// </summary>
    public virtual WorkspaceSeries Copy()
    {
      return new WorkspaceSeries()
      {
        Title = Title,
        Description = Description,
        Range = Range
      };
    }

    /// <summary>
    /// An exact type match is required. Range is equal if both references are the same, which
    /// covers both being null, or if SeriesRange.Equals says so.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == null || this.GetType() != obj.GetType())
        return false;

      WorkspaceSeries other = (WorkspaceSeries)obj;
      return this.Title == other.Title && this.Description == other.Description && (ReferenceEquals(this.Range, other.Range) || (this.Range != null && this.Range.Equals(other.Range)));
    }

    public override int GetHashCode()
    {
      return Services.General.HashCode.Combine(
        Title, Description, Range
      );
    }
  }

  /// <summary>
  /// Adds a record of where a series setting was saved.
  /// </summary>
  public class WorkspaceSeriesExtended : WorkspaceSeries
  {
    /// <summary>
    /// Holds scope setting
    /// </summary>
    public WorkspaceSeriesScopeIdentifier SettingScope { get; set; }


    /// <summary>
    /// SettingScope is always rebuilt as a new object, with its fields read through
    /// null-conditional access.
    /// </summary>
    public override WorkspaceSeries Copy()
    {
      return new WorkspaceSeriesExtended()
      {
        Title = Title,
        Description = Description,
        Range = Range,
        SettingScope = new WorkspaceSeriesScopeIdentifier()
        {
          Scope = SettingScope?.Scope,
          SensorTitle = SettingScope?.SensorTitle,
          ReportName = SettingScope?.ReportName,
        }
      };
    }

    /// <summary>
    /// base.Equals repeats the type check and compares Title, Description and Range. The scope is
    /// then compared the same way Range is.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == null || this.GetType() != obj.GetType())
        return false;

      WorkspaceSeriesExtended other = (WorkspaceSeriesExtended)obj;
      return base.Equals(obj) && (ReferenceEquals(this.SettingScope, other.SettingScope) || (this.SettingScope != null && this.SettingScope.Equals(other.SettingScope)));
    }

    public override int GetHashCode()
    {
      return Services.General.HashCode.Combine(
        base.GetHashCode(), SettingScope
      );
    }

  }

  /// <summary>
  /// Identifies the save scope and, where that scope needs them, the sensor and report it applies
  /// to.
  /// </summary>
  public class WorkspaceSeriesScopeIdentifier
  {
    /// <summary>
    /// Holds scope id of where setting was saved
    /// </summary>
    public WorkspaceSaveScope? Scope { get; set; }

    /// <summary>
    /// Holds sensor title on which setting was initially applied
    /// </summary>
    public string SensorTitle { get; set; }

    /// <summary>
    /// Holds report name on which setting was initially applied
    /// </summary>
    public string ReportName { get; set; }

    public override bool Equals(object obj)
    {
      if (obj == null || this.GetType() != obj.GetType())
        return false;
      // No == operator is defined, so this is a reference shortcut.
      if (this == obj)
        return true;
      var other = (WorkspaceSeriesScopeIdentifier)obj;
      return this.Scope == other.Scope && SensorTitle == other.SensorTitle && ReportName == other.ReportName;
    }

    public override int GetHashCode()
    {
      return Services.General.HashCode.Combine(
        Scope, SensorTitle, ReportName
      );
    }

    /// <summary>
    /// A missing scope defaults to AllSeries, and only the fields that scope needs are kept.
    /// AllSeries keeps neither name, Sensor keeps the sensor title, and Report keeps both. For
    /// example, Create(Sensor, "T1", "R1") leaves ReportName null.
    /// </summary>
    public static WorkspaceSeriesScopeIdentifier Create(WorkspaceSaveScope? scope = null, string sensorTitle = null, string reportName = null)
    {
      if (!scope.HasValue) scope = WorkspaceSaveScope.AllSeries;

      var ret = new WorkspaceSeriesScopeIdentifier
      {
        Scope = scope
      };

      switch (ret.Scope)
      {
        case WorkspaceSaveScope.AllSeries:
          break;
        case WorkspaceSaveScope.Sensor:
          ret.SensorTitle = sensorTitle;
          break;
        case WorkspaceSaveScope.Report:
          ret.SensorTitle = sensorTitle;
          ret.ReportName = reportName;
          break;
        default:
          break;
      }

      return ret;
    }
  }

  /// <summary>
  /// Holds history of all workspace level settings
  /// </summary>
  public class WorkspaceSeriesContainer : WorkspaceSeriesExtended
  {
    /// <summary>
    /// Holds history of all workspace setting
    /// </summary>
    public List<WorkspaceSeriesExtended> Series { get; set; }

    /// <summary>
    /// Each history entry is copied through its own virtual Copy, so nested containers keep their
    /// type. A null history becomes an empty list.
    /// </summary>
    public override WorkspaceSeries Copy()
    {
      var wsse = new WorkspaceSeriesContainer()
      {
        Title = Title,
        Description = Description,
        Range = Range,
      };

      wsse.SettingScope = new WorkspaceSeriesScopeIdentifier()
      {
        Scope = SettingScope?.Scope,
        SensorTitle = SettingScope?.SensorTitle,
        ReportName = SettingScope?.ReportName,
      };

      wsse.Series = Series?.Select(x => (x.Copy() as WorkspaceSeriesExtended)).ToList() ?? new List<WorkspaceSeriesExtended>();

      return wsse;
    }

    public override bool Equals(object obj)
    {
      if (obj == null || this.GetType() != obj.GetType())
        return false;

      WorkspaceSeriesContainer other = (WorkspaceSeriesContainer)obj;
      // The history lists must be the same reference or both non-null with equal entries in the
      // same order, on top of the base comparison.
      return base.Equals(obj) && (ReferenceEquals(this.Series, other.Series) || (this.Series != null && other.Series != null && this.Series.SequenceEqual(other.Series)));
    }

    public override int GetHashCode()
    {
      return Services.General.HashCode.Combine(
        base.GetHashCode(), Series
      );
    }
  }
}
