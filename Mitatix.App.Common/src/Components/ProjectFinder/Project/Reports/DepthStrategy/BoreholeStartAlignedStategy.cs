/*
 * Lines boreholes up by their own start depth: each gets limits of one common length from its
 * start, and a window at the same offset and height as a reference borehole. AlignBoreholes and
 * Reset set limits then windows, CascadeDepthChanges spreads one borehole's window to the rest,
 * and SetHoverDepth carries a hover position across.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports.DepthStrategy
{
    public class BoreholeStartAlignedStategy : IDepthAlignmentStrategy
    {
        public void AlignBoreholes( ObservableCollection< BoreholeReportHolder > items )
        {
            // The tallest loaded span sets every borehole's limit length; e.g. spans 50 and 30
            // give 50, so a borehole starting at 250 gets limits 250 to 300.
            var maxHeight = items.Where( x => x.HasData ).Select( x => x.EndDepth - x.StartDepth ).Max();
            if( maxHeight <= 0 )
            {
                return;
            }

            if( items.Any( x => x.HasData ) )
            {
                var borehole = items.FirstOrDefault( x => x.HasData );
                if( borehole == null )
                {
                    return;
                }

                // The first loaded borehole is the reference: start 100 showing 110 to 130 gives
                // offset 10 and height 20, so a borehole starting at 250 shows 260 to 280.
                double startOffset = borehole.VisibleStartDepth - borehole.StartDepth;
                double visibleHeight = borehole.VisibleEndDepth - borehole.VisibleStartDepth;

                foreach( var bh in items )
                {
                    double newStart = bh.StartDepth + startOffset;
                    double newEnd = newStart + visibleHeight;

                    bh.ChangeDepthLimits( bh.StartDepth, bh.StartDepth + maxHeight );
                    bh.ChangeVisibleDepth( newStart, newEnd );
                }
            }
            else
            {
                foreach( var bh in items )
                {
                    bh.ChangeDepthLimits( bh.StartDepth, bh.StartDepth + maxHeight );
                    bh.ChangeVisibleDepth( bh.StartDepth, bh.StartDepth + maxHeight );
                }
            }
        }

        public void CascadeDepthChanges( BoreholeReportHolder changed, IEnumerable< BoreholeReportHolder > all )
        {
            // Same offset and height rule as alignment, but the edited borehole is the reference
            // and the limits stay unchanged.
            double startOffset = changed.VisibleStartDepth - changed.StartDepth;
            double visibleHeight = changed.VisibleEndDepth - changed.VisibleStartDepth;

            foreach( var bh in all.Where( x => x != changed ) )
            {
                double newStart = bh.StartDepth + startOffset;
                double newEnd = newStart + visibleHeight;

                bh.ChangeVisibleDepth( newStart, newEnd );
            }
        }

        public void Reset( IEnumerable< BoreholeReportHolder > items )
        {
            var maxHeight = items.Where( x => x.HasData ).Select( x => x.EndDepth - x.StartDepth ).Max();
            foreach( var bh in items )
            {
                bh.ChangeDepthLimits( bh.StartDepth, bh.StartDepth + maxHeight );
                bh.ChangeVisibleDepth( bh.StartDepth, bh.StartDepth + maxHeight );
                bh.ClearHighlight();

                bh.DatumDepth = null;
            }
        }

        public void SetHoverDepth( string boreholeId, double hoverDepth, IEnumerable< BoreholeReportHolder > items )
        {
            // The hovered borehole's offset from its start is carried to each borehole, measured
            // from its own start.
            var hovered = items.FirstOrDefault( x => x.BoreholeId == boreholeId );
            foreach( var bh in items )
            {
                // E.g. hovered start 100 at depth 115 puts a borehole starting at 250 at 265; with
                // no id match the raw depth goes to all.
                bh.SetHoverDepth( hovered == null ? hoverDepth : bh.StartDepth + hoverDepth - hovered.StartDepth );
            }
        }
    }
}
