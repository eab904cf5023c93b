/*
 * Holds the recipe for a cluster report: clustering, averaging and normalization settings plus one
 * ReportComposition per source depth report. GetConstruction converts a finished wizard context
 * into this form and passes each source through ConvertToReportComposition. ObjectType carries a
 * fixed string that ExternalReportCollectionExtensions.IsClusterReport compares against to
 * recognise the construction.
 */
using IXTADOR.Shared.Services.General.SpatialDataAnalysis.Average;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard;
using Mitatix.App.Common.General.SpatialDataAnalysis;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction
{
    public class ClusterReportConstruction : ReportConstruction
    {
        /// <summary>
        /// Type tag compared by IsClusterReport; changing it stops constructions carrying the old
        /// value from being recognised as cluster reports.
        /// </summary>
        public const string _ObjectType = "ClusterReportConstruction";

        public override string ObjectType { get; set; } = _ObjectType;

        public ClusteringMethodDto ClusteringMethod { get; set; }

        public AverageMethodDto AveragingMethod { get; set; }

        public General.SpatialDataAnalysis.Normalization.INormalizationMethod NormalizationMethod { get; set; }

        internal static ReportConstruction GetConstruction(ClusterReportCreatorWizardContext clusterReportWizardContext)
        {
            // A wizard with no cluster count set falls back to 10 clusters.
            return new ClusterReportConstruction()
            {
                ClusteringMethod = ClusteringMethodDto.ConvertTo(
                    clusterReportWizardContext.ClusteringMethod,
                    clusterReportWizardContext.NumberOfClusters.GetValueOrDefault(10)),
                AveragingMethod = AverageMethodDto.Convert(clusterReportWizardContext.AveragingMethod),
                NormalizationMethod = clusterReportWizardContext.NormalizationMethod,
                Reports = ConvertTo(clusterReportWizardContext.Sources)
            };
        }
               
        /// <summary>
        /// Keeps the order of the sources, with one composition per display model.
        /// </summary>
        public static List<ReportComposition> ConvertTo(ObservableCollection<ClusterSourceDisplayModel> clusterSourceDisplayModels)
        {
            return clusterSourceDisplayModels.Select(csdm => ConvertToReportComposition(csdm)).ToList();
        }

        public static ReportComposition ConvertToReportComposition(
            ClusterSourceDisplayModel clusterSourceDisplay)
        {
            var depthModel =
                clusterSourceDisplay.DepthReport;

            // The sensor comes from the display options when they exist; otherwise the file's
            // SensorId is cast to the Sensor type.
            var sensorCode =
                depthModel.BaseReportViewModel.ReportDisplayOptions != null
                ? depthModel.BaseReportViewModel.ReportDisplayOptions.SensorId
                : (IXTADOR.Shared.Services.Sensor)depthModel.BaseReportViewModel.Model.File.SensorId;

            var report = new ReportComposition
            {
                BoreholeId = depthModel.ViewModel?.BoreholeId,
                ProjectId = depthModel.ViewModel?.ProjectId
            };

            // Every selectable series goes into exactly one of the two sets, split by IsSelected;
            // duplicate names collapse into one entry.
            report.VisibleSeries = new HashSet<string>(
                clusterSourceDisplay.SelectableSeries.Where(x => x.IsSelected).Select(y => y.Name));

            report.HiddenSeries = new HashSet<string>(
                clusterSourceDisplay.SelectableSeries.Where(x => !x.IsSelected).Select(y => y.Name));

            // UniqueId ties the composition back to the specific depth report display model it
            // came from.
            report.UniqueId = depthModel.UniqueId;
            report.FileTypeId = depthModel.ViewModel.FileId;
            report.Sensor = sensorCode;
            report.Interval = depthModel.BaseReportViewModel.Model.Interval;
            report.IntervalTitle = depthModel.BaseReportViewModel.Model.IntervalTitle;
            report.SensorTitle = depthModel.BaseReportViewModel.Model.File.SensorTitle;
            report.AliasName = depthModel.BaseReportViewModel.AliasName;
            report.SensorType = depthModel.BaseReportViewModel.SensorType;
            report.ReportName = depthModel.BaseReportViewModel.ReportName;
            report.ReportDescription = depthModel.BaseReportViewModel.ReportDescription;
            report.SelectedSeries = null;

            // GetSaveTitle is given the finished composition, so it runs only after every other
            // field has been set.
            report.Title = ReportComposition.GetSaveTitle(report);
            return report;
        }
    }

    /// <summary>
    /// Flattens an IClusteringMethod into plain values; the distance and initialization methods are
    /// kept by Name only, and the count comes from the caller.
    /// </summary>
    public class ClusteringMethodDto
    {
        public string Name { get; set; }
        public string DistanceMethod { get; set; }
        public string LinkageMethod { get; set; }
        public int NumberOfClusters { get; set; }
        public string InitializationMethod { get; set; }

        public static ClusteringMethodDto ConvertTo(IClusteringMethod clusteringMethod, int numberOfClusters)
        {
            return new ClusteringMethodDto()
            {
                Name = clusteringMethod.Name,
                DistanceMethod = clusteringMethod.SelectedDistanceMethod.Name,
                NumberOfClusters = numberOfClusters,
                InitializationMethod = clusteringMethod.SelectedInitializationMethod.Name,
            };
        }
    }

    public class NormalizationMethodDto
    {
        public string Name { get; set; }
    }
}
