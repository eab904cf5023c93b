/*
 * Abstract base for a legend entry that leaves the R, G and B colour channels of IMineralColour to
 * subclasses. Title, short code, custom-title flag and name are plain properties, and Title and
 * Name can be overridden.
 */
#region Using Directives

using IXTADOR.Shared.Services.General.Colour;

#endregion

namespace IXTADOR.Shared.Services.Report.DisplayModels
{
    public abstract class BaseLegendItemDisplayModel : IMineralColour
    {

        #region IMineralColour Implementation

        public abstract int R { get; set; }
        public abstract int G { get; set; }
        public abstract int B { get; set; }
        #endregion
        #region Data Properties
        public virtual string Title { get; set; }
        public string ShortCode { get; set; }
        public bool HasCustomTitle { get; set; }
        public virtual string Name { get; set; }        
        #endregion
    }
}
