/*
 * Redux-style async action that saves a borehole's edited classification mappings. It reads the
 * borehole's spectral classification state and returns silently when there are no edits. Otherwise
 * it dispatches Started, builds the mappings to save and writes them through the write model. It
 * then dispatches Success with the saved list, or Failure with the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{


    public class SaveClassificationMappingChanges : AsyncAction<AppState>
    {
        public const string Type = nameof(SaveClassificationMappingChanges);
        private readonly string _boreholeId;
        private readonly string _projectId;
        private readonly IClassificationWriteModel _writeModel;

        public SaveClassificationMappingChanges(string projectId, string boreholeId, IClassificationWriteModel writeModel)
            : base(Type)
        {
            _boreholeId = boreholeId;
            _writeModel = writeModel;
            _projectId = projectId;
        }


        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            await Run(dispatch, getState, cancellationToken, _projectId, _boreholeId, _writeModel);
        }

        /// <summary>
        /// Static, so the save can run without constructing the action; every input comes from the
        /// parameters and getState.
        /// </summary>
        public static async Task Run(Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken, string _projectId, string _boreholeId, IClassificationWriteModel _writeModel)
        {
            var spectralClassification = AppStateSelectors.GetBorehole(getState(), _projectId, _boreholeId)
                .SpectralClassification;

            // Nothing is dispatched on this path, so a Started message is never left without a
            // matching Success or Failure.
            if (spectralClassification.EditableMineralClassMappings.Object == null)
            {
                return;
            }


            dispatch(new SaveClassificationMappingChangesStarted(_projectId,_boreholeId));
            try
            {
                var updatedClassificationMappings = GetClassificationMapping(_boreholeId, spectralClassification);


                if (await _writeModel.SetClassification(_projectId, _boreholeId, updatedClassificationMappings))
                {
                    dispatch(new SaveClassificationMappingChangesSuccess(_projectId, _boreholeId,updatedClassificationMappings));
                }
                else
                {
                    // A false result from the write model becomes an exception, so it reaches the
                    // same Failure dispatch as thrown errors.
                    throw new Exception("Unable to save classification");
                }

            }
            catch (Exception e)
            {
                // Errors from building the mappings and from the write are both caught here, so
                // none reach the caller.
                dispatch(new SaveClassificationMappingChangesFailure(_projectId, _boreholeId, e));
            }

        }

        /// <summary>
        /// Converts the edits and compares them with the stored mappings. Each mapping with at
        /// least one unsaved change is flagged ClassificationEdited, and minerals with an empty
        /// ClassNumber are stripped out. Mappings that ToOriginal reused from stored state are the
        /// same objects, so these assignments change them too.
        /// </summary>
        private static List<ClassificationMapping> GetClassificationMapping(string boreholeId, SpectralClassificationState state)
        {
            
            var baseClassificationMappings = state.ClassificationMappings.Object;
            var editableClassificationMappings = state.EditableMineralClassMappings.Object?.ToOriginal(boreholeId, state.ClassificationMappings.Object);
            var unsavedMineralClassMappings = baseClassificationMappings.GetUnsavedMineralClassMappings(editableClassificationMappings);

            foreach (var classificationMapping in editableClassificationMappings)
            {
                // When no group matches, the default pair has a null Key, which the check below
                // treats as no changes.
                var kvPair = unsavedMineralClassMappings.FirstOrDefault(x => x.Key.Sensor == classificationMapping.SensorId && x.Key.ClassificationGroup == classificationMapping.ClassificationGroup);
                if (kvPair.Key != null &&kvPair.Value.Count()>0)
                {
                    classificationMapping.ClassificationEdited = true;
                }
                // This filter runs after the comparison, so empty-ClassNumber minerals took part
                // in the comparison but are not sent to the write model.
                var mineralGroup = classificationMapping.MineralGroup
                    .Where(x => x.ClassNumber.Length != 0).ToList();
                
                classificationMapping.MineralGroup = mineralGroup.ToArray();
            }

            return editableClassificationMappings;
        }

    }
}
