/*
 * Helpers on ClassificationIdentifier: one tests for an unedited dominant-material classification,
 * one compares identifiers field by field, and one hashes only the group and sensor.
 */
using System;

namespace IXTADOR.Shared.Services.Mineral.DataTransferObjects
{
    public static class ClassificationIdentifierExtensions
    {
        public static bool IsUneditedAutoDominant ( this ClassificationIdentifier filter )
        {
            if ( filter == null ) return false;
            // ClassificationGroup must be set here; the result is true only for the
            // dominant-material library type with IsEdited false.
            return filter.ClassificationGroup.LIB_FILETYPEID == ( int )ServiceConstants.GlobalLibraryType.DominantMaterial && !filter.IsEdited;
        }

        public static bool AreSame ( this ClassificationIdentifier x, ClassificationIdentifier y )
        {
            // IsEdited is not compared, and Equals is called on the fields of x, so those must be
            // non-null.
            return x.ClassificationGroup.Equals( y.ClassificationGroup ) && x.ProjectId.Equals( y.ProjectId ) && x.BoreholeId.Equals( y.BoreholeId ) && x.SensorId.Equals(y.SensorId);
        }

        /// <summary>
        /// Shift binds tighter than XOR, giving (group hash &lt;&lt; 2) ^ sensor hash; project and
        /// borehole are left out.
        /// </summary>
        public static int GetClassificationSensorHashCode ( this ClassificationIdentifier x ) => x.ClassificationGroup.GetHashCode() << 2 ^ x.SensorId.GetHashCode();
    }
}
