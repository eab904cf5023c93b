/*
 * Holds edited mineral groups and edited borehole states. It reports whether either list has
 * anything pending.
 */
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels
{
    public class ProjectSpectralClassificationPendingEditsModel
    {
        public List<EditableUsedMineralGroupModel> EditedMinerals { get; set; }
        public List<Mosaic.BoreholeState> EditedSpectralClassifications { get; set; }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so each list is tested for null before Any(). Two null
        /// lists or two empty lists give false.
        /// </summary>
        public bool HasPendingEdits => EditedMinerals != null && EditedMinerals.Any() ||
                                       EditedSpectralClassifications != null && EditedSpectralClassifications.Any();
    }
}
