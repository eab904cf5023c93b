/*
 * Builds the mineral-group rows shown for a project's spectral classification under one filter.
 * ToModel stores the project id and filter and gets the rows from ConvertToMineralGroups. That
 * method gathers every mapping title the given boreholes hold under the filter, drops duplicates,
 * orders them, and builds one MineralGroupDisplayModel per title through ConvertToMineralGroup.
 * Each group takes its colour, description and short code from the project's used-mineral-group
 * entry with that title, or else from a borehole mapping, and registers each matching borehole
 * mapping so its data flag follows them.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

#endregion

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels
{
    public class ProjectClassificationMappingModel
    {
        #region Properties

        public string ProjectId { get; set; }
        public SpectralClassificationFilter Filter { get; set; }

        public MvxObservableCollection<MineralGroupDisplayModel> MineralGroups { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The constructor is private, so instances come only from ToModel.
        /// </summary>
        private ProjectClassificationMappingModel()
        {
        }

        #endregion

        /// <summary>
        /// Every row receives the same project id and dispatch callback, so commands raised from
        /// any row address this project.
        /// </summary>
        internal static ProjectClassificationMappingModel ToModel(ProjectState projectState, IEnumerable<BoreholeState> selectedBoreholesWithFilter, SpectralClassificationFilter filter, Action<Message> dispatch)
        {
            var id = projectState._id;

            return new ProjectClassificationMappingModel
            {
                ProjectId = id,
                Filter = filter,
                MineralGroups = ConvertToMineralGroups(projectState, selectedBoreholesWithFilter, filter, dispatch)
            };
        }

        private static MvxObservableCollection<MineralGroupDisplayModel> ConvertToMineralGroups(ProjectState projectState, IEnumerable<BoreholeState> selectedBoreholesWithFilter, SpectralClassificationFilter filter, Action<Message> dispatch)
        {
            List<string> distinctCorrectedMinerals = new List<string>();

            foreach (BoreholeState borehole in selectedBoreholesWithFilter)
            {
                // The filter is indexed directly here, so every borehole passed in must hold
                // mappings for it, unlike the later lookups, which test ContainsKey first.
                MvxObservableCollection<EditableMineralClassMappingDisplay> list = borehole.SpectralClassification.EditableMineralClassMappings.Object[filter];

                distinctCorrectedMinerals.AddRange(list.Select(x => x.Title));
            }

            // Distinct uses exact title equality, while ordering uses the value that
            // ClassNameReplacer returns for each title rather than the title itself.
            List<string> distinctOrderedMinerals = distinctCorrectedMinerals.Distinct().OrderBy(x => x.ClassNameReplacer()).ToList();

            MvxObservableCollection<MineralGroupDisplayModel> mineralGroups = new MvxObservableCollection<MineralGroupDisplayModel>();

            foreach (string mineralTitle in distinctOrderedMinerals)
            {
                mineralGroups.Add(ConvertToMineralGroup(projectState, selectedBoreholesWithFilter, filter, mineralTitle, dispatch));
            }

            return mineralGroups;
        }

        private static MineralGroupDisplayModel ConvertToMineralGroup(ProjectState projectState, IEnumerable<BoreholeState> selectedBoreholesWithFilter, SpectralClassificationFilter filter, string mineralTitle, Action<Message> dispatch)
        {
            string projectId = projectState._id;

            ProjectSpectralClassificationState projectSpectralClassificationState = projectState.SpectralClassification;

            // This is the project-level entry for the mineral, and when found it alone supplies
            // colour, description and short code; a null list gives a null representative through
            // the ?. operator.
            EditableUsedMineralGroupModel representative =
                projectSpectralClassificationState.EditableUsedMineralGroups.Object?.FirstOrDefault(
                    x => x.Title == mineralTitle);

            // Only boreholes whose mappings under this filter contain the title are kept, and
            // their mappings are the ones registered below.
            List<BoreholeState> selectedBoreholes = selectedBoreholesWithFilter
                .Where(x => x.SpectralClassification.EditableMineralClassMappings.Object.ContainsKey(filter)
                            && x.SpectralClassification.EditableMineralClassMappings.Object[filter].Any(p => p.Title == mineralTitle))
                .ToList();

            IXTADOR.Shared.Services.General.Colour.HaveColour colour = representative?.Colour;
            string description = representative?.Description;
            string shortCode = representative?.ShortCode;

            // Without a project entry the fallback order is a selected borehole's mapping under
            // the current filter, then a mapping with the title under any filter of a selected
            // borehole; if neither is found, all three values stay null.
            if (representative == null)
            {
                BoreholeState boreHoleWithMappingsForCurrentFilter =
                    selectedBoreholes.FirstOrDefault(
                        b => b.SpectralClassification.EditableMineralClassMappings.Object.ContainsKey(filter)
                             && b.SpectralClassification.EditableMineralClassMappings.Object[filter].Any(
                                 y => y.Title == mineralTitle));

                EditableMineralClassMappingDisplay representativeMineralMapping = boreHoleWithMappingsForCurrentFilter?.SpectralClassification.
                    EditableMineralClassMappings.Object[filter].FirstOrDefault(y => y.Title == mineralTitle);

                if (representativeMineralMapping == null)
                {
                    EditableMineralClassMappingDisplay otherRepresentativeMineralMapping = selectedBoreholes.FirstOrDefault(
                        b => b.SpectralClassification.EditableMineralClassMappings.Object.Any(
                            x => x.Value.Any(
                                y => y.Title == mineralTitle)))?.SpectralClassification.EditableMineralClassMappings.Object
                        .FirstOrDefault(x => x.Value.Any(y => y.Title == mineralTitle)).Value?.FirstOrDefault(
                            y => y.Title == mineralTitle);

                    if (otherRepresentativeMineralMapping != null)
                    {
                        representativeMineralMapping = otherRepresentativeMineralMapping;
                    }
                }

                if (representativeMineralMapping != null)
                {
                    colour = representativeMineralMapping.Colour;
                    description = representativeMineralMapping.Description;
                    shortCode = representativeMineralMapping.ShortCode;
                }
            }

            // Title is set in the initializer, before Register runs, because Register throws when
            // the titles differ; every row shares the project's current mineral lock object.
            MineralGroupDisplayModel result = new MineralGroupDisplayModel(projectId, dispatch)
            {
                Title = mineralTitle,
                Colour = colour,
                Description = description,
                ShortCode = shortCode,
                MineralLock = projectSpectralClassificationState.MineralLock.Object
            };

            bool setHasData = false;

            // Only the first mapping with the title in each borehole is registered, so a group
            // gets at most one mapping per borehole.
            foreach (BoreholeState selectedBorehole in selectedBoreholes)
            {
                if (selectedBorehole.SpectralClassification.EditableMineralClassMappings.Object.ContainsKey(filter))
                {
                    EditableMineralClassMappingDisplay mappingDisplay = selectedBorehole.SpectralClassification.
                        EditableMineralClassMappings.Object[filter].FirstOrDefault(y => y.Title == mineralTitle);

                    if (mappingDisplay != null)
                    {
                        result.Register(mappingDisplay);
                        // The initial flag is accumulated here, with null counting as false,
                        // because Register does not compute HasData.
                        setHasData |= mappingDisplay.HasData.GetValueOrDefault();
                    }
                }
            }

            // A true value flips HasData from its default false and so fills ClassNumbers; with
            // false, the setter returns early and ClassNumbers stays unset.
            result.HasData = setHasData;

            return result;
        }
    }
}
