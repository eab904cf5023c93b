/*
 * Lets each borehole keep its own depth range; instead of moving the others, a window change or a
 * hover marks the active borehole's visible depths as a highlight on the other boreholes. The
 * active one's own highlight is cleared, and the hover depth goes unchanged to all.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports.DepthStrategy
{
    public class IndependentDepthStategy : IDepthAlignmentStrategy
    {
        public void CascadeDepthChanges( BoreholeReportHolder changed, IEnumerable< BoreholeReportHolder > all )
        {
            // Only loaded boreholes get the highlight here, unlike SetHoverDepth, which highlights
            // every other item.
            foreach( var bh in all.Where( x => x.HasData && x != changed ) )
            {
                bh.SetHighlight( changed.VisibleStartDepth, changed.VisibleEndDepth );
            }

            // Cleared after the loop so the edited borehole does not show its own window as a
            // highlight.
            changed.ClearHighlight();
        }

        public void AlignBoreholes( ObservableCollection< BoreholeReportHolder > items )
        {
            // Each borehole takes its own start and end as limits and keeps its window inside them.
            foreach( var bh in items )
            {
                bh.ChangeDepthLimits( bh.StartDepth, bh.EndDepth );
                bh.ChangeVisibleDepth( bh.VisibleStartDepth, bh.VisibleEndDepth );
            }
        }

        public void Reset( IEnumerable< BoreholeReportHolder > items )
        {
            foreach( var bh in items )
            {
                bh.ChangeDepthLimits( bh.StartDepth, bh.EndDepth );
                // Reset widens each window back to its borehole's full start-to-end span.
                bh.ChangeVisibleDepth( bh.StartDepth, bh.EndDepth );
                bh.ClearHighlight();

                bh.DatumDepth = null;
            }
        }

        public void SetHoverDepth( string boreholeId, double hoverDepth, IEnumerable< BoreholeReportHolder > items )
        {
            foreach( var bh in items )
            {
                bh.SetHoverDepth( hoverDepth );
            }

            // The hover depth is applied even when the id matches no borehole; only the
            // highlighting needs a match.
            var selectedBh = items.FirstOrDefault( x => x.BoreholeId == boreholeId );
            if( selectedBh == null )
            {
                return;
            }

            foreach( var bh in items )
            {
                if( bh == selectedBh )
                {
                    bh.ClearHighlight();
                }
                else
                {
                    bh.SetHighlight(selectedBh.VisibleStartDepth, selectedBh.VisibleEndDepth);
                }
            }
        }
    }
}
