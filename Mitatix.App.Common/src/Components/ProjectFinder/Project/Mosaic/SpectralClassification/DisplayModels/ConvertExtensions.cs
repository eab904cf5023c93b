/*
 * Converts between mineral class mapping DTOs and their editable and display forms, using
 * UnsafeConvert to copy matching members and then setting the colour and class-number fields by
 * hand. The main path is the collection ToOriginal, which rebuilds a ClassificationMapping by
 * walking class numbers from 1 upward, giving each number to the first editable mapping that holds
 * it, and merging mappings that share a title. On the way in, colours become a HaveColour; on the
 * way out they are copied back as R, G and B.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.Colour;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Math = System.Math;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels
{
    public static class ConvertExtensions
    {
        /// <summary>
        /// Anchored and case-insensitive, so only the word class followed by digits matches, for
        /// example Class12 but not Class12a.
        /// </summary>
        private static Regex _isClassMatcher = new Regex("^class\\d+$", RegexOptions.IgnoreCase);

        public static EditableMineralClassMappingDisplay ToEditable(this MineralClassMapping mineralGroup)
        {
            var editableMineralClassMapping = mineralGroup.UnsafeConvert<EditableMineralClassMappingDisplay>();
            // The editable type keeps its colour in a separate HaveColour object, so one is built
            // from the same source.
            editableMineralClassMapping.Colour = mineralGroup.UnsafeConvert<HaveColour>();

            return editableMineralClassMapping;
        }

        public static MineralClassMapping ToOriginal(this EditableMineralClassMappingDisplay editableMineralClassMapping, MineralClassMapping original)
        {
            var originalMineralClassMapping = editableMineralClassMapping.UnsafeConvert<MineralClassMapping>();
            // An existing mapping with the same title keeps its stored colour; only a new mapping
            // takes the edited Colour, which must then be non-null.
            if (original != null)
            {
                originalMineralClassMapping.R = original.R;
                originalMineralClassMapping.G = original.G;
                originalMineralClassMapping.B = original.B;
            }
            else
            {
                originalMineralClassMapping.R = editableMineralClassMapping.Colour.R;
                originalMineralClassMapping.G = editableMineralClassMapping.Colour.G;
                originalMineralClassMapping.B = editableMineralClassMapping.Colour.B;
            }
            // Class numbers start empty because the collection overload appends them one at a
            // time.
            originalMineralClassMapping.ClassNumber = new int[0];

            return originalMineralClassMapping;
        }

        public static ClassificationMapping ToOriginal(
            this IEnumerable<EditableMineralClassMappingDisplay> editableMineralClassMappings,
            string boreholeId, ClassificationMapping originalClassificationMapping)
        {
            var itemsList = new List<MineralClassMapping>();
            // Highest class number across all mappings, where a mapping with no class numbers
            // counts as 0; Max throws on an empty sequence, so at least one mapping is needed.
            var maxClassNumber = editableMineralClassMappings.Max(x => x.ClassNumbers.Max(y => (int?)y.Number).GetValueOrDefault());
            // Example: mappings holding {1,3} and {2} give a maximum of 3, so classes 1, 2 and 3
            // are visited in order and each number is appended in ascending order to its mapping.
            for (var @class = 1; @class < maxClassNumber + 1; @class++)
            {
                var editableMineralClassMapping = editableMineralClassMappings
                .FirstOrDefault(x => x.ClassNumbers.FirstOrDefault(y => y.Number == @class && y.HasData != false) != null);

                if (editableMineralClassMapping != null)
                {
                    // Mappings sharing a title merge into one output entry, so their class numbers
                    // build up there.
                    var originalMineralClassMapping = itemsList
                .FirstOrDefault(x => x.Title == editableMineralClassMapping.Title);
                    if (originalMineralClassMapping == null)
                    {
                        // The source is searched by title so an existing entry keeps its colour;
                        // the source and its MineralGroup must be non-null.
                        var original = originalClassificationMapping.MineralGroup
                            .FirstOrDefault(x => x.Title == editableMineralClassMapping.Title);
                        originalMineralClassMapping = editableMineralClassMapping.ToOriginal(original);
                        itemsList.Add(originalMineralClassMapping);
                    }
                    var classMappings = new List<int>(originalMineralClassMapping.ClassNumber);
                    classMappings.Add(@class);
                    originalMineralClassMapping.ClassNumber = classMappings.ToArray();
                }
            }

            // The rest of the classification is copied from the source and only MineralGroup is
            // replaced, so a mapping that kept no class numbers drops out.
            var originalMineralMapping = originalClassificationMapping.Convert<ClassificationMapping, ClassificationMapping>();
            originalMineralMapping.MineralGroup = itemsList.ToArray();

            return originalMineralMapping;
        }

        public static DisplayMineralGroup ToDisplayMineralGroup(this EditableMineralClassMappingDisplay editableMineralClassMapping)
        {
            var item = editableMineralClassMapping.UnsafeConvert<DisplayMineralGroup>();
            item.R = editableMineralClassMapping.Colour.R;
            item.G = editableMineralClassMapping.Colour.G;
            item.B = editableMineralClassMapping.Colour.B;
            return item;
        }

        public static EditableUsedMineralGroupModel ToEditableUsedMineralGroupModel(this EditableMineralClassMapping editableMineralClassMapping)
        {
            return editableMineralClassMapping.UnsafeConvert<EditableUsedMineralGroupModel>();
        }

        public static List<MineralGroup> ToMineralGroup(this IEnumerable<DisplayMineralGroup> displayMineralGroup)
        {
            return displayMineralGroup.Select(x => x.ToMineralGroup()).ToList();
        }

        public static MineralGroup ToMineralGroup(this DisplayMineralGroup displayMineralGroup)
        {
            var item = displayMineralGroup.UnsafeConvert<MineralGroup>();
            item.R = displayMineralGroup.R;
            item.G = displayMineralGroup.G;
            item.B = displayMineralGroup.B;
            return item;
        }

        public static MineralGroup ToMineralGroup(this EditableMineralClassMappingDisplay editableMineralClassMapping)
        {
            var item = editableMineralClassMapping.UnsafeConvert<MineralGroup>();
            item.R = editableMineralClassMapping.Colour.R;
            item.G = editableMineralClassMapping.Colour.G;
            item.B = editableMineralClassMapping.Colour.B;
            return item;
        }

        public static bool IsClass(this EditableMineralClassMappingDisplay arg)
        {
            // Spaces are removed first, so "Class 7" counts as a class; a null Title throws.
            return _isClassMatcher.Match(arg.Title.Replace(" ","")).Success;
        }
    }
}
