/*
 * Extension methods over the dictionary that maps each filter to its editable mineral legend
 * collection, plus helpers that read box ids from AppState and keep class numbers ordered. The
 * dictionary helpers look entries up by filter equality and never create a missing entry. As a
 * result, Add, Contains and Remove do nothing or return false for a filter that has no collection
 * yet. GetRange returns the stored collection itself, and the preview panel binds that collection
 * directly.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.SpectralOperations;
using MvvmCross.Core.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.General;
using Mitatix.App.Common.Redux;
using static System.String;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Selectors
{
    public static class SpectralClassificationStateSelectors
    {
        /// <summary>
        /// Returns null rather than an empty collection when the filter has no entry, which lets
        /// callers tell a missing entry from an entry with no items.
        /// </summary>
        public static MvxObservableCollection<EditableMineralClassMappingDisplay> GetRange(this SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>> mineralLegendContainer, SpectralClassificationFilter spectralClassificationFilter)
        {
            if (mineralLegendContainer.TryGetValue(spectralClassificationFilter, out var legend))
            {
                return legend;
            }
            return null;
        }

        /// <summary>
        /// Ignores an unknown filter instead of creating an entry; the item goes into the stored
        /// observable collection, which raises its own change notification.
        /// </summary>
        public static void Add(this SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>> mineralLegendContainer, SpectralClassificationFilter spectralClassificationFilter, EditableMineralClassMappingDisplay item)
        {
            if (!mineralLegendContainer.TryGetValue(spectralClassificationFilter, out var legend))
            {
                return;
            }

            legend.Add(item);
        }

        public static bool Contains(this SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>> mineralLegendContainer, SpectralClassificationFilter spectralClassificationFilter, EditableMineralClassMappingDisplay item)
        {
            return mineralLegendContainer.TryGetValue(spectralClassificationFilter, out var legend)
                   && legend.Contains(item);
        }


        /// <summary>
        /// False both when the filter is absent and when the item is not in its collection.
        /// </summary>
        public static bool Remove(this SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>> mineralLegendContainer, SpectralClassificationFilter spectralClassificationFilter, EditableMineralClassMappingDisplay item)
        {
            return mineralLegendContainer.TryGetValue(spectralClassificationFilter, out var legend)
                   && legend.Remove(item);
        }

        /// <summary>
        /// Three SOM levels count as box level; every other value returns false.
        /// </summary>
        public static bool IsBoxLevel(SomLevel level)
        {
            switch (level)
            {
                case SomLevel.BoxLevelSOM:
                case SomLevel.Combined:
                case SomLevel.BoxClassImage:
                return true;
            }

            return false;
        }

        public static string GetFirstBoxIdWithValidClassificationGroups(this AppState appState, string boreholeId)
        {
            if (boreholeId == null)
            {
                return null;
            }

            // Keeps boxes with at least one class group whose SomLevel is not box level; a box
            // whose groups are all box level is skipped.
            var boxes = appState
                .GetBorehole(boreholeId)?
                .Boxes?
                .Where(p => p.Value.ClassGroups.Where(x => !IsBoxLevel(x.Value.SomLevel)).Count() > 0);

            // When no box qualifies, FirstOrDefault yields a default pair whose Key is null, so
            // null is returned; which box comes first depends on the enumeration order of Boxes.
            var id = boxes?.FirstOrDefault().Key;

            return id;
        }

        /// <summary>
        /// Unlike the method above, looks the borehole up by both project and borehole id and takes
        /// the first box key without filtering.
        /// </summary>
        public static string GetFirstBoxId(this AppState appState, string projectId, string boreholeId)
        {
            if (boreholeId == null || projectId == null)
            {
                return null;
            }

            var id = appState
                .GetBorehole(projectId, boreholeId)?
                .Boxes?
                .Keys?
                .FirstOrDefault();

            return id;
        }

        /// <summary>
        /// Inserts before the first element with a larger Number, so an ascending list stays
        /// ascending and an equal Number goes after existing equals. Example: [1,3,5] with 4 finds
        /// 5 at index 2 and gives [1,3,4,5]; 6 finds nothing and is appended.
        /// </summary>
        public static void Insert(this MvxObservableCollection<ClassNumber> classNumbers, ClassNumber classNumber)
        {
            var item = classNumbers.FirstOrDefault(x => x.Number > classNumber.Number);
            if (item == null)
            {
                classNumbers.Add(classNumber);
            }
            else
            {
                var index = classNumbers.IndexOf(item);
                classNumbers.Insert(index, classNumber);
            }
           
        }

    }
}
