/*
 * Collects every choice the cluster report wizard makes: import target, external report
 * collection, clustering, averaging and normalization methods, cluster count, depth reports,
 * boundaries and color palette. The summary step reads its name, description and boundaries from
 * here. Report data comes from the boundaries through the inherited overload, and the report
 * construction is built by handing the whole context to the cluster construction helper.
 */
using System;
using System.Collections.ObjectModel;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.General.SpatialDataAnalysis.Average;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;
using Mitatix.App.Common.General.SpatialDataAnalysis;
using Mitatix.App.Common.General.SpatialDataAnalysis.Normalization;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard
{
    /// <summary>
    /// Shared state passed through all wizard steps and finally handed to the create-report action.
    /// </summary>
    public class ClusterReportCreatorWizardContext : ConstructedReportContext, IClusterReportCreatorInformationStepRequirements
    {
        /// <summary>
        /// Internal setters let only code in this assembly change these values, unlike the method
        /// choices below, which have public setters.
        /// </summary>
        public bool ImportIntoExistingReportGroup { get; internal set; }
        public bool ImportIntoNewReportGroup { get; internal set; }

        public ExternalReportCollection SelectedExternalReportCollection { get; internal set; }
        public IClusteringMethod ClusteringMethod { get; set; }
        public IAverageMethod AveragingMethod { get; set; }
        public INormalizationMethod NormalizationMethod { get; set; }

        public DepthSeries PrimarySeries { get; internal set; }

        [Obsolete]
        public ObservableCollection<ClusterSourceDisplayModel> Sources { get; set; }


        /// <summary>
        /// Null when no cluster count has been chosen.
        /// </summary>
        public int? NumberOfClusters { get; set; }

        public ObservableCollection<DepthReportDisplayModel> LinkableDepthReports{ get; internal set; }
        public DepthReportDisplayModel DepthReport { get; internal set; }
        public DepthReportDisplayModel LinkedDepthReport { get; internal set; }

        /// <summary>
        /// The summary step refuses activation when this is null or empty and shows it deduplicated
        /// by title, but report data still receives the full list.
        /// </summary>
        public System.Collections.Generic.List<BoundaryDisplay> Boundaries { get; set; }
        
        public string ColorPalette { get; internal set; }

        /// <summary>
        /// Newtonsoft skips this property when serializing the context.
        /// </summary>
        [JsonIgnore]
        public DepthReportDisplayModel PrimaryReport { get; internal set; }

        /// <summary>
        /// Report data is built from the boundaries chosen in the wizard.
        /// </summary>
        public override string GetReportData()
        {
            return GetReportData(Boundaries);
        }

        public override ReportConstruction GetReportConstruction()
        {
            // Passes the context itself, so construction can read every choice made in the wizard.
            return ClusterReportConstruction.GetConstruction(this);
        }
    }
}
