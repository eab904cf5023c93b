/*
 * Builds a graph type from jagged double arrays of a given dataset type, and gives the axis ranges
 * for a depth report.
 */
using IXTADOR.Shared.Services.Report;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes.Builders
{
    public interface IGraphTypeBuilder
    {
        void Build(IEnumerable<double[][]> Arrays, RenderableSeriesDataSetType inputType);
        GraphTypeRanges GetAxisRange(DefaultDepthReport depthReport);
    }
}
