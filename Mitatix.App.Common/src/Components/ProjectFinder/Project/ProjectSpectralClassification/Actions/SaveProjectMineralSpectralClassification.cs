/*
 * Saves a project's unsaved spectral classification mappings in one write and reports progress as
 * dispatched messages. Execute hands the fields captured at construction to the static Run. Run
 * sends Started, gathers the mappings of every borehole into one list and passes it to the writer.
 * It then sends one SaveClassificationMappingChangesSuccess per borehole with pending changes,
 * followed by a final Success. When nothing is pending, no write is made and Success follows
 * Started directly. Any exception becomes a Failure message and is rethrown only when
 * shouldBubbleFailure is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.General;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    class SaveProjectMineralSpectralClassification : AsyncAction<AppState>
    {
        /// <summary>
        /// Both fields are set once in the constructor and reused on every Execute.
        /// </summary>
        IClassificationWriteModel writeModel;
        string projectId;

        public const string Type = "SaveProjectMineralSpectralClassification";

        public SaveProjectMineralSpectralClassification(string projectId, IClassificationWriteModel writeModel) : base(Type)
        {
            this.writeModel = writeModel;
            this.projectId = projectId;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            await Run(dispatch, getState, cancellationToken, projectId, writeModel);
        }

        /// <summary>
        /// Started is sent inside the try, before state is read, so an error while building the
        /// list still ends in Failure. The bare throw keeps the original stack trace.
        /// </summary>
        public static async Task Run(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken, string projectId, IClassificationWriteModel writer, bool shouldBubbleFailure = false)
        {
            try
            {
                dispatch(new SaveProjectMineralSpectralClassificationStarted(projectId));

                var projectState = getState().GetProject(projectId);

                // This query is deferred and is enumerated only after a successful write. The ==
                // true test treats a null at any level as having no pending changes.
                var boreholes = projectState.Boreholes.Values.Where(x => x.SpectralClassification?.UnsavedMineralClassMappings?.Object?.Any() == true);
                var unSaveClassificationMapping = GetProjectClassification(projectState);

                if (unSaveClassificationMapping.Any())
                {
                    var success = await writer.SetProjectClassification(projectId, unSaveClassificationMapping);
                    // A false result sends no per-borehole success and is reported as a failure.
                    if (!success)
                    {
                        throw new InvalidOperationException("Project classification mappings were not stored.");
                    }
                    if (success)
                    {
                        foreach (var borehole in boreholes)
                        {
                            var boreholeId = borehole._id;
                            // Each borehole's message gets only the combined-list entries whose
                            // BoreholeId matches it, which may be an empty list.
                            var boreholeClassification = unSaveClassificationMapping.Where(x => x.BoreholeId == boreholeId).ToList();
                            dispatch(new SaveClassificationMappingChangesSuccess(projectId, boreholeId, boreholeClassification));
                        }
                    }
                }

                dispatch(new SaveProjectMineralSpectralClassificationSuccess(projectId));
            }
            catch (Exception e)
            {
                dispatch(new SaveProjectMineralSpectralClassificationFailure(projectId, e));

                if (shouldBubbleFailure)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Concatenates the per-borehole lists and skips boreholes that yield null, so the result
        /// is empty when nothing is pending.
        /// </summary>
        static List<ClassificationMapping> GetProjectClassification(ProjectState projectState)
        {
            var result = new List<ClassificationMapping>();
            foreach (var borehole in projectState.Boreholes.Values)
            {
                var boreholeClassification = GetClassificationMapping(borehole);
                if (boreholeClassification != null)
                {
                    result.AddRange(boreholeClassification);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when the spectral classification, server mappings or editable mappings are
        /// missing, or when they do not differ. Otherwise it returns all of the borehole's
        /// mappings, not only the changed ones.
        /// </summary>
        static List<ClassificationMapping>? GetClassificationMapping(BoreholeState borehole)
        {
            var spectralClassification = borehole.SpectralClassification;
            if (spectralClassification == null)
            {
                return null;
            }
            var boreholeId = borehole._id;

            var serverMapping = spectralClassification.ClassificationMappings.Object;
            if (spectralClassification.ClassificationMappings.Object == null)
            {
                return null;
            }

            if (spectralClassification.EditableMineralClassMappings.Object == null)
            {
                return null;
            }

            var newMapping = spectralClassification.EditableMineralClassMappings.Object?.ToOriginal(boreholeId, spectralClassification.ClassificationMappings.Object);
            var unsavedSensorMineralClass = serverMapping.GetUnsavedMineralClassMappings(newMapping);
            if (unsavedSensorMineralClass.Count == 0)
            {
                return null;
            }

            // For example, if the unsaved pair sensor A, group 1 holds two entries, mapping A/1 is
            // flagged edited and A/2 is left alone. Mineral groups with ClassNumber lengths 3, 0
            // and 2 shrink to two.
            foreach (var classificationMapping in newMapping)
            {
                var item = unsavedSensorMineralClass.FirstOrDefault(x => x.Key.Sensor == classificationMapping.SensorId
                    && x.Key.ClassificationGroup == classificationMapping.ClassificationGroup);
                // With no match, FirstOrDefault yields a default pair whose Key is null, and this
                // check skips it.
                if (item.Key != null && item.Value.Count() > 0)
                {
                    classificationMapping.ClassificationEdited = true;
                }
                var mineralGroup = classificationMapping.MineralGroup.Where(x => x.ClassNumber.Length != 0).ToList();
                classificationMapping.MineralGroup = mineralGroup.ToArray();
            }

            return newMapping;
        }
    }
}
