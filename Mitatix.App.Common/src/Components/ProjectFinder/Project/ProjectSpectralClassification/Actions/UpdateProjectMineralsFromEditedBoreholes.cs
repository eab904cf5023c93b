/*
 * Rebuilds a project's editable used mineral group list from boreholes that have unsaved mineral
 * class mappings. Execute passes its stored project id to the static Run. Run dispatches Started,
 * then computes the new list on a background task. It dispatches Success with that list, Done when
 * nothing differs, or Failure if any exception is thrown along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    internal class UpdateProjectMineralsFromEditedBoreholes : AsyncAction<AppState>
    {
        /// <summary>
        /// Set once by the constructor and handed to Run on each Execute.
        /// </summary>
        private string projectId;

        public const string Type = "UpdateProjectMineralsFromEditedBoreholes";

        public UpdateProjectMineralsFromEditedBoreholes(string projectId) : base(Type)
        {
            this.projectId = projectId;
        }

        public override async Task Execute(
            Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            await Run(dispatch, getState, cancellationToken, projectId);
        }

        public static async Task Run(
            Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken,
            string projectId)
        {
            try
            {
                dispatch(new UpdateProjectMineralsFromEditedBoreholesStarted(projectId));

                List<EditableUsedMineralGroupModel> editedMinerals = await Task.Run(async () =>
                {
                    // State is read only after this pause, so it reflects whatever was dispatched
                    // in the meantime.
                    await Task.Delay(500);

                    ProjectState project = getState().GetProject(projectId);
                    ProjectSpectralClassificationState spectralClassification = project.SpectralClassification;

                    // The null-conditional with == true keeps only boreholes whose unsaved mapping
                    // list exists and has at least one entry.
                    List<BoreholeState> boreholesWithUnsavedChanges = project.Boreholes.Values
                        .Where(x => x.SpectralClassification.UnsavedMineralClassMappings.Object?.Any() == true)
                        .ToList();

                    List<EditableUsedMineralGroupModel> originalClasses = spectralClassification.EditableUsedMineralGroups.Object;
                    List<ProjectMineralGroup> originalMinerals = spectralClassification.ProjectMineralGroups.Object;

                    // Flattens the values of edited keys whose classification group can classify,
                    // drops entries that are classes, keeps the first entry per Title, then
                    // removes titles already present in the project mineral groups; two boreholes
                    // both adding one title give a single entry.
                    List<EditableMineralClassMappingDisplay> allNewClasses = boreholesWithUnsavedChanges
                        .SelectMany(b => b.SpectralClassification.EditableMineralClassMappings.Object?
                            .Where(v => v.Key.ClassificationGroup.CanClassify() && v.Key.IsEdited).SelectMany(x => x.Value))
                        .ToList()
                        .Where(x => !x.IsClass())
                        .DistinctBy(x => x.Title)
                        .ToList()
                        .Where(x => !originalMinerals.Contains(original => original.Title == x.Title))
                        .ToList();

                    // Existing editable groups that have no matching project mineral group, which
                    // is the set the new entries are compared against.
                    List<EditableUsedMineralGroupModel> intersection = originalClasses
                        .Where(x => !originalMinerals.Contains(original => original.Title == x.Title))
                        .ToList();

                    // Compared by Title; below, Item1 is added and Item2 is removed.
                    Tuple<IEnumerable<EditableMineralClassMappingDisplay>, IEnumerable<EditableUsedMineralGroupModel>>
                        differences = allNewClasses.CompareLists(intersection, (a, b) => a.Title == b.Title);

                    if (differences.Item1.Any() || differences.Item2.Any())
                    {
                        // Working on a copy leaves the state's list untouched; for example
                        // original [A, X] with A a project group and new edits [Y] gives
                        // intersection [X], adds [Y], removes [X], result [A, Y].
                        List<EditableUsedMineralGroupModel> union =
                            new List<EditableUsedMineralGroupModel>(originalClasses);

                        foreach (EditableUsedMineralGroupModel removedClass in differences.Item2)
                        {
                            union.Remove(removedClass);
                        }

                        foreach (EditableMineralClassMappingDisplay addedClass in differences.Item1)
                        {
                            union.Add(addedClass.ToEditableUsedMineralGroupModel());
                        }

                        return union;
                    }

                    // Null means no difference and leads to Done instead of Success.
                    return null;
                });


                if (editedMinerals == null)
                {
                    dispatch(new UpdateProjectMineralsFromEditedBoreholesDone(projectId));
                    return;
                }


                dispatch(new UpdateProjectMineralsFromEditedBoreholesSuccess(projectId, editedMinerals));
            }
            catch (Exception e)
            {
                dispatch(new UpdateProjectMineralsFromEditedBoreholesFailure(projectId, e));
            }
        }
    }
}
