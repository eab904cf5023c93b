/*
 * Looks up a box's name by id, either from a borehole or straight from its id-to-box map, and
 * returns null rather than throwing when any piece is missing.
 */
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes
{
    public static class BoxExtensions
    {
        public static string GetBoxName(this BoreholeState borehole, string boxId)
        {
            if (borehole == null || string.IsNullOrEmpty(boxId))
            {
                return null;
            }

            // A null Boxes map still reaches the dictionary overload as an extension call, and
            // that overload returns null for it.
            return borehole.Boxes.GetBoxName(boxId);
        }

        public static string GetBoxName(this Dictionary<string, BoxState> boxStates, string boxId)
        {
            if (boxStates == null || string.IsNullOrEmpty(boxId) || !boxStates.ContainsKey(boxId))
            {
                return null;
            }

            return boxStates[boxId]?.Name;
        }
    }
}
