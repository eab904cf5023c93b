/*
 * Converts edited mineral-class displays, keyed by sensor and classification group, back into
 * ClassificationMapping objects, then compares them with the stored originals. ToOriginal builds
 * the edited list first. GetUnsavedMineralClassMappings then pairs each original with the edited
 * mapping of the same sensor and group. For each mineral, matched on ShortCode and Title, it
 * records a change, a removal or an addition. Compare decides whether a matched pair is a change
 * by asking the edited mineral which properties differ.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.General;
using MvvmCross.Core.ViewModels;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.General.Extensions;
using System.Linq;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public static class ClassificationMappingExtensions
    {


        /// <summary>
        /// Returns null, not an empty list, when the dictionary is null. Otherwise it yields one
        /// mapping per dictionary entry, in the dictionary's enumeration order.
        /// </summary>
        public static List<ClassificationMapping> ToOriginal(
            this SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>
                editableMineralClassMappings, string boreholeId, IEnumerable<ClassificationMapping> originalClassificationMapping)
        {
            if (editableMineralClassMappings == null)
            {
                return null;
            }
            var classificationMappings = new List<ClassificationMapping>();

            foreach (var pair in editableMineralClassMappings)
            {
                var filter = pair.Key;
                var display = pair.Value;
                // The original is matched on sensor and group. FirstOrDefault yields null when
                // nothing matches, and that null goes into the branch below unchanged.
                var originalMapping = originalClassificationMapping.FirstOrDefault(x =>
                    x.SensorId == filter.Sensor && x.ClassificationGroup == filter.ClassificationGroup);
                // Groups whose title contains the Unmasked Auto Dominant text, or whose SOM level
                // is RoiClass, ignore the edits. They reuse the stored original object itself, not
                // a copy.
                if (filter.ClassificationGroup.GROUPTITLE.Contains("Unmasked Auto Dominant")  ||
                    filter.ClassificationGroup.SOMLEVELNAME == IXTADOR.Shared.Services.SpectralOperations.SomLevel.RoiClass)
                {
                    classificationMappings.Add(originalMapping);

                }
                else
                {
                    var classificationMapping = display.ToOriginal(boreholeId, originalMapping);
                    classificationMappings.Add(classificationMapping);
                }
            }
            return classificationMappings;
        }

        /// <summary>
        /// Example: originals A and B; edited A with one differing property, and C with class
        /// number "3". The result holds a change for A, a removal for B with no edited side, and an
        /// addition for C with no original side. Originals with no edited counterpart produce
        /// nothing.
        /// </summary>
        public static SafeDictionary<SpectralClassificationFilter, IEnumerable<UnsavedMineralClassMapping>> GetUnsavedMineralClassMappings(this IEnumerable<ClassificationMapping> originals, IEnumerable<ClassificationMapping> editeds)
        {
            var unsavedMappings = new List<UnsavedMineralClassMapping>();
            foreach (var original in originals)
            {
                var filter = new SpectralClassificationFilter(original.SensorId, original.ClassificationGroup);

                var edited = editeds.FirstOrDefault(x =>
                    x.ClassificationGroup == original.ClassificationGroup && x.SensorId == original.SensorId);
                if (edited == null)
                    continue;
                foreach (var originalMineral in original.MineralGroup)
                {
                    var m = edited.MineralGroup.FirstOrDefault(x=>x.ShortCode == originalMineral.ShortCode &&x.Title == originalMineral.Title);
                    if (m != null)
                    {
                        var unsavedMapping = Compare(filter, originalMineral, m);
                        if (unsavedMapping != null)
                        {
                            unsavedMappings.Add(unsavedMapping);
                        }
                    }

                    else
                    {
                        unsavedMappings.Add(new UnsavedMineralClassMapping(filter, originalMineral, null, null));
                    }
                }

                // Edited minerals missing from the original count as additions, except those with
                // an empty ClassNumber, which are left out.
                foreach (var editedMineral in edited.MineralGroup)
                {
                    if (original.MineralGroup.FirstOrDefault(x => x.ShortCode == editedMineral.ShortCode && x.Title == editedMineral.Title) != null)
                    {
                        continue;
                    }
                    if (editedMineral.ClassNumber.Length == 0)
                    {
                        continue;
                    }
                    unsavedMappings.Add(new UnsavedMineralClassMapping(filter, null, editedMineral, null));

                }
            }


            var groupedUnsavedMappings = new SafeDictionary<SpectralClassificationFilter, IEnumerable<UnsavedMineralClassMapping>>();
            foreach (var key in unsavedMappings.Select(x => x.Filter).Distinct())
            {
                // Where is lazy, so each group is filtered from unsavedMappings when it is
                // enumerated. Grouping relies on the filter type's equality for both Distinct and
                // ==.
                groupedUnsavedMappings[key] = unsavedMappings.Where(x => x.Filter == key);
            }

            return groupedUnsavedMappings;
        }





        private static UnsavedMineralClassMapping Compare(SpectralClassificationFilter filter, MineralClassMapping original, MineralClassMapping edited)
        {
            // An empty property list means the matched pair is identical, so null tells the caller
            // to record nothing.
            var mineralClassPropertyInfo = edited.ChangedProperties(original);
            if (mineralClassPropertyInfo.Count == 0)
            {
                return null;
            }

            return new UnsavedMineralClassMapping(filter, original, edited, mineralClassPropertyInfo);

        }
    }
}
