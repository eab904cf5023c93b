/*
 * Mineral legend entry that implements the colour channels as auto-properties and derives its Name
 * from WorkspaceName or Title.
 */
#region Using Directives


#endregion

namespace IXTADOR.Shared.Services.Report.DisplayModels
{
    public class MineralLegendItemDisplayModel : BaseLegendItemDisplayModel
    {
        #region Extra Properties

        public string WorkspaceName { get; set; }

        #endregion

        #region Extra Properties
        public override string Name
        {
            // Title is used only when WorkspaceName is null; an empty WorkspaceName is returned
            // unchanged.
            get { return WorkspaceName ?? Title; }
        }
        #endregion

        #region IMineralColour Implementation

        public override int R { get; set; }
        public override int G { get; set; }
        public override int B { get; set; }
        #endregion
    }
}
