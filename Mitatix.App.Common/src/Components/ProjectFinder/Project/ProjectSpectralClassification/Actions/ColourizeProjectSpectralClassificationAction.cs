/*
 * Copies the colours of a project's editable mineral groups onto the mineral groups inside each
 * available spectral filter mapping. Execute reads both collections from the app state and
 * dispatches Done straight away when either one is missing or empty. Otherwise it runs
 * GetColourizedSpectralFilter on a background task. That helper returns a new dictionary when at
 * least one colour changed and null when none did, and Execute turns this into a Success message
 * or a Done message. Any exception becomes a Failure message, and a Started message comes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    class ColourizeProjectSpectralClassification : AsyncAction<AppState>
    {
        public const string Type = "ColourizeProjectSpectralClassification";

        private readonly string projectId;

        public ColourizeProjectSpectralClassification(string projectId) : base(Type)
        {

            this.projectId = projectId;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            dispatch(new ColourizeProjectSpectralClassificationStarted(projectId));
            try
            {
                var spectralClassification = AppStateSelectors.GetProject(getState(), projectId).SpectralClassification;

                var spectralFilter = spectralClassification.AvailableSpectralFilters.Object;

                var mineralGroup = spectralClassification.EditableUsedMineralGroups.Object;
                // With no filters or no mineral groups there is nothing to colour, so Done is
                // dispatched and the action returns.
                if (spectralFilter == null || spectralFilter.Count == 0 || mineralGroup == null || mineralGroup.Count == 0)
                {
                    dispatch(new ColourizeProjectSpectralClassificationDone(projectId));
                    return;
                }

                // A null result from the helper means every matched mineral already had its
                // group's colour, so Done is sent rather than a Success message with an unchanged
                // map.
                var updatedGroupMappings = await Task.Run(() => GetColourizedSpectralFilter(spectralFilter, mineralGroup));
                if (updatedGroupMappings != null)
                {
                    dispatch(new ColourizeProjectSpectralClassificationSuccess(projectId, updatedGroupMappings));
                }
                else
                {
                    dispatch(new ColourizeProjectSpectralClassificationDone(projectId));
                }
            }
            catch (Exception exception)
            {
                dispatch(new ColourizeProjectSpectralClassificationFailure(projectId, exception));
            }
        }

        private Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel> GetColourizedSpectralFilter(
            Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel> spectralFilter,
            List<EditableUsedMineralGroupModel> mineralGroup)
        {
            // Only the dictionary is new here. The mapping models and their mineral groups are not
            // cloned, so colours are set on the very entries reached through it.
            var copy = new Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel>(spectralFilter);
            var changed = false;

            foreach (var filter in copy.Values)
            {
                foreach (var mineral in filter.MineralGroups)
                {

                    // Matching is by Title and takes the first group if titles repeat, and a
                    // mineral with no group of that title keeps its colour. For example, a mineral
                    // titled Chlorite and coloured red, paired with a group Chlorite coloured
                    // blue, becomes blue and marks the result as changed.
                    var matching = mineralGroup.FirstOrDefault(x => x.Title == mineral.Title);

                    if (matching != null && mineral.Colour != matching.Colour)
                    {
                        mineral.Colour = matching.Colour;
                        changed = true;
                    }
                }
            }
            return changed ? copy : null;
        }
    }

    public class ColourizeProjectSpectralClassificationStarted : Message, IProjectSpecific
    {
        public const string Type = "ColourizeProjectSpectralClassificationStarted";

        public string ProjectId { get; }

        public ColourizeProjectSpectralClassificationStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }
}
