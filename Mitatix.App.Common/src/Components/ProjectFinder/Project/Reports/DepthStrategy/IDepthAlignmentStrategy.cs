/*
 * Keeps depths in step across borehole report holders. It passes one holder's change to all the
 * others, resets them, aligns a collection, and shares one borehole's hover depth.
 */
using IXTADOR.Shared.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports.DepthStrategy
{
    public interface IDepthAlignmentStrategy
    {
        void CascadeDepthChanges(BoreholeReportHolder changed, IEnumerable<BoreholeReportHolder> all);
        void Reset(IEnumerable<BoreholeReportHolder> items);
        void AlignBoreholes(ObservableCollection<BoreholeReportHolder> items);
        void SetHoverDepth(string boreholeId, double hoverDepth, IEnumerable<BoreholeReportHolder> items);
    }
}
