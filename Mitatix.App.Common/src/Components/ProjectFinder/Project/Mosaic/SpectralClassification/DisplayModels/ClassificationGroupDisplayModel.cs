/*
 * Wraps classification groups for display and adds helpers for them. ToDisplayModel pairs a group
 * with the file-type alias whose FileTypeID matches the group's LIB_FILETYPEID. The display Name
 * then uses that alias in place of the group title. CanClassify rejects null groups and groups
 * whose file type is in a fixed box-level set. AreEqual checks whether a display list wraps the
 * same groups as a raw list, in the same order.
 */
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels
{
    public class ClassificationGroupDisplayModel
    {
        public ClassificationGroup ClassificationGroup { get; set; }
        /// <summary>
        /// Alias is null when ToDisplayModel found no match, so the name falls back to GROUPTITLE.
        /// </summary>
        public string Name => Alias is null ? ClassificationGroup.GROUPTITLE : Alias.AliasDisplayName;
        public int Rank => ClassificationGroup.DISPLAYRANK;
        public FileTypeAlias Alias { get; set; }
    }

    public static class ClassificationGroupExtensions
    {
        public static ClassificationGroupDisplayModel ToDisplayModel(this ClassificationGroup classificationGroup, IEnumerable<FileTypeAlias> fileTypeAliases)
        {
            // When several aliases share the file type ID, the first in enumeration order wins;
            // when none matches, the alias is null.
            var match = fileTypeAliases.FirstOrDefault(x => x.FileTypeID == classificationGroup.LIB_FILETYPEID);

            return new ClassificationGroupDisplayModel
            {
                ClassificationGroup = classificationGroup,
                Alias = match
            };
        }

        private static bool IsBoxLevel(this ClassificationGroup classificationGroup)
        {
            if (classificationGroup == null)
                return false;

            // Only these three file type IDs count as box level; any other ID returns false.
            switch (classificationGroup.LIB_FILETYPEID)
            {
                case 106:
                case 338:
                case 1319:
                    return true;
            }

            return false;
        }

        public static bool CanClassify(this ClassificationGroup classificationGroup)
        {
            if (classificationGroup == null)
                return false;

            // A non-null group can be classified unless its file type is box level.
            return !IsBoxLevel(classificationGroup);
        }

        public static bool AreEqual(this IEnumerable<ClassificationGroupDisplayModel> classificationGroups, IEnumerable<ClassificationGroup> classificationGroups2)
        {
            // Order matters: two lists with the same groups in a different order return false.
            if (classificationGroups.Count() != classificationGroups2.Count())
                return false;

            for (int i = 0; i < classificationGroups.Count(); i++)
            {
                if (classificationGroups.ElementAt(i).ClassificationGroup != classificationGroups2.ElementAt(i))
                    return false;
            }

            return true;
        }
    }
}
