/*
 * Defines the key for one spectral classification view: a sensor paired with a classification
 * group. Value equality lets it index the per-filter legend dictionaries. Extension methods test
 * its group type and check whether the borehole's image products include a matching mineral map.
 * IsEdited is mutable and left out of equality and hashing, so toggling it never moves a filter to
 * a different key.
 */
using System;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels
{
    public class SpectralClassificationFilter
    {
        public SpectralClassificationFilter(Sensor sensor, ClassificationGroup classificationGroup)
        {
            if (classificationGroup == null)
            {
                // Only the group is checked; the parameter name reported is the type's full name.
                throw new ArgumentNullException(typeof(ClassificationGroup).FullName);
            }
            
            Sensor = sensor;
            ClassificationGroup = classificationGroup;
            

        }
        public Sensor Sensor { get; }
        public ClassificationGroup ClassificationGroup { get; }
        public bool IsEdited { get; set; }

        /// <summary>
        /// Equal filters share this hash; equality compares the sensor and the group themselves.
        /// A null Sensor throws here.
        /// </summary>
        public override int GetHashCode()
        {
            // << binds tighter than ^, so the group hash is shifted left four bits before the XOR.
            return ClassificationGroup.GetHashCode() << 4 ^ Sensor.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The as cast turns any other type into null, which the typed overload answers with
            // false.
            return Equals(obj as SpectralClassificationFilter);
        }

        public bool Equals(SpectralClassificationFilter obj)
        {
            return obj != null && obj.Sensor == Sensor && obj.ClassificationGroup == ClassificationGroup;
        }



        public static bool operator ==(SpectralClassificationFilter c1, SpectralClassificationFilter c2)
        {
            // Checking references first makes null == null true and keeps Equals from being called
            // on a null left side.
            if (ReferenceEquals(c1, c2))
            {
                return true;
            }

            if (ReferenceEquals(c1, null))
            {
                return false;
            }

            if (ReferenceEquals(c2, null))
            {
                return false;
            }

            return c1.Equals(c2);
        }

        public static bool operator !=(SpectralClassificationFilter c1, SpectralClassificationFilter c2)
        {
            return !(c1 == c2);
        }

        


        public override string ToString()
        {
            // Example: a sensor that prints as S1 and a group with SOMLEVELNAME L give S1_L.
            return $"{Sensor}_{ClassificationGroup.SOMLEVELNAME}";
        }
    }

    public static class SpectralClassificationFilterExtensions
    {
        public static bool IsUneditedAutoDominant(this SpectralClassificationFilter filter)
        {
            // True for dominant-material groups only until IsEdited is set.
            return filter.ClassificationGroup.LIB_FILETYPEID == (int)ServiceConstants.GlobalLibraryType.DominantMaterial && !filter.IsEdited;
        }

        public static bool GetHasDeliveredProducts(this SpectralClassificationFilter filter, BoreholeState borehole)
        {
            // Matches the sensor by its description text; null image products or a null sensor
            // list give false.
            var sensor = borehole.ImageProducts?.Sensors?.FirstOrDefault(x => x.Name == filter.Sensor.GetDescription());
            if (sensor == null)
            {
                return false;
            }

            var section = sensor.Sections.FirstOrDefault(x => x.Name == "Mineral Map");
            if (section == null)
            {
                return false;
            }

            // Subsections whose ProductId does not parse as an integer are skipped. Example:
            // ProductId "12" matches MINERALMAPFILETYPEID 12, while "12a" never matches.
            var mineralMap = section.SubSections.FirstOrDefault(y => int.TryParse(y.ProductId, out var val) && val == filter.ClassificationGroup.MINERALMAPFILETYPEID);
            return mineralMap != null;
        }
    }
}
