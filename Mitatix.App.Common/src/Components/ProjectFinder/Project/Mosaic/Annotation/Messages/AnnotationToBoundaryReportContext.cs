/*
 * Turns annotation instances into boundary display entries for a report by matching each instance
 * to a definition in its group by id. The matched definition supplies the title and colour, and
 * the instance supplies the depth range. Serialising the list is left to the base class's static
 * GetReportData.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
	public class AnnotationToBoundaryReportContext : ConstructedReportContext
    {
        public IEnumerable<AnnotationInstance> AnnotationInstances { get; set; }
        public AnnotationGroupDefinition AnnotationGroupDefinition { get; set; }

        public override string GetReportData()
        {
            // A missing group, missing instances and an empty sequence all give the same output as
            // an empty boundary list, rather than an error.
            if (AnnotationGroupDefinition == null || AnnotationInstances == null || !AnnotationInstances.Any())
            {
                return ConstructedReportContext.GetReportData(new List<BoundaryDisplay>());
            }

            var boundaries = new List<BoundaryDisplay>();

            foreach (var annotationInstance in AnnotationInstances)
            {
                // Each instance triggers a linear search, and the first definition with a matching
                // id wins.
                var annotationDefinition = AnnotationGroupDefinition
                                                .AnnotationDefinitions
                                                .FirstOrDefault(x => x._id == annotationInstance.DefinitionId);

                // An instance whose DefinitionId matches no definition is skipped. For example,
                // three instances with one unmatched id give two boundaries.
                if (annotationDefinition != null)
                {
                    var boundaryDisplay = new BoundaryDisplay(annotationInstance.StartDepth, annotationInstance.EndDepth);
                    boundaryDisplay.Title = annotationDefinition.Name;
                    boundaryDisplay.BackgroundColour = annotationDefinition.Colour;

                    boundaries.Add(boundaryDisplay);
                };
            }

            return ConstructedReportContext.GetReportData(boundaries);
        }

        public override ReportConstruction GetReportConstruction()
        {
            return null;
        }
    }
}
