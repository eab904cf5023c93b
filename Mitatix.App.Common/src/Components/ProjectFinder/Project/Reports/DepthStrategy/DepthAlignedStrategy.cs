/*
 * Puts every borehole on one shared depth scale: limits run from the shallowest start to the
 * deepest end, and each window shows the same absolute depths. AlignBoreholes uses loaded
 * boreholes only, Reset uses all items, and edits and hover depth are copied unchanged to every
 * borehole.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports.DepthStrategy
{
    public class DepthAlignedStrategy : IDepthAlignmentStrategy
    {
        public void AlignBoreholes( ObservableCollection<BoreholeReportHolder> items )
        {
            // With no loaded borehole nothing changes, since there is no span to take limits from.
            var loaded = items.Where( x => x.HasData ).ToList();
            if( !loaded.Any() )
            {
                return;
            }

            // All boreholes get the limits of the loaded ones and the window the first loaded one
            // shows, kept inside those limits.
            var start = loaded.Min( x => x.StartDepth );
            var end = loaded.Max( x => x.EndDepth );
            var visibleStart = loaded[0].VisibleStartDepth;
            var visibleEnd = loaded[0].VisibleEndDepth;

            foreach( var bh in items )
            {
                bh.ChangeDepthLimits( start, end );
                bh.ChangeVisibleDepth( visibleStart, visibleEnd );
            }
        }

        public void Reset( IEnumerable<BoreholeReportHolder> items )
        {
            // Unlike AlignBoreholes, unloaded boreholes also count toward the shared limits here;
            // e.g. starts 10 and 40 with ends 90 and 120 give 10 to 120.
            var start = items.Min( x => x.StartDepth );
            var end = items.Max( x => x.EndDepth );

            foreach( var bh in items )
            {
                bh.ChangeDepthLimits( start, end );
                bh.ChangeVisibleDepth( bh.MinDepth, bh.MaxDepth );
                bh.ClearHighlight();
                bh.DatumDepth = null;
            }
        }

        public void CascadeDepthChanges( BoreholeReportHolder changed, IEnumerable<BoreholeReportHolder> all )
        {
            foreach( var bh in all.Where( x => x != changed ) )
            {
                // Absolute depths are copied as they are: changing one window to 50-70 shows 50-70
                // in all the others.
                bh.ChangeVisibleDepth( changed.VisibleStartDepth, changed.VisibleEndDepth );
            }
        }

        public void SetHoverDepth( string boreholeId, double hoverDepth, IEnumerable<BoreholeReportHolder> items )
        {
            foreach( var bh in items )
            {
                bh.SetHoverDepth( hoverDepth );
            }
        }
    }
}
