/*
 * Converts a BoreholeQAQCStateDto into a BoreholeQAQCState. The public ToModel builds the
 * top-level model and sends each history entry through the private History and User overloads,
 * which overload resolution picks by argument type. A null depthPoints or depthsegmentediting
 * stays null, while null history or QA arrays become empty lists. Only Completed, DateModified and
 * History are set on each GeneralState, so CompletedDate, Type and the ids keep their defaults.
 */
using System.Linq;

namespace IXTADOR.Shared.Services.MetaData.DataTransferObject
{
    public static class BoreholeQAQCStateDtoExtensions
    {
        /// <summary>
        /// A null dto throws NullReferenceException on the first property read. OfType drops null
        /// elements and elements of any other runtime type, so a coreLogging array of two
        /// LithologyQAQCState objects and one other object yields a list of two.
        /// </summary>
        public static BoreholeQAQCState ToModel(this BoreholeQAQCStateDto dto)
        {
            var model = new BoreholeQAQCState
            {
                _id = dto._id,
                ProjectId = dto.projectId,
                DepthPoints = dto.depthPoints == null
                    ? null
                    : new GeneralState
                    {
                        Completed = dto.depthPoints.completed,
                        DateModified = dto.depthPoints.dateModified,
                        History = dto.depthPoints.history?.Select(h => h.ToModel()).ToList() ??
                                  new System.Collections.Generic.List<StateBase>()
                    },
                DepthSegmentEditing = dto.depthsegmentediting == null
                    ? null
                    : new GeneralState
                    {
                        Completed = dto.depthsegmentediting.completed,
                        DateModified = dto.depthsegmentediting.dateModified,
                        History = dto.depthsegmentediting.history?.Select(h => h.ToModel()).ToList() ??
                                  new System.Collections.Generic.List<StateBase>()
                    },
                CoreLogging =
                    dto.coreLogging?.OfType<LithologyQAQCState>().ToList() ??
                    new System.Collections.Generic.List<LithologyQAQCState>(),
                SpectralClassification =
                    dto.spectralClassification?.OfType<ClassificationQAQCState>().ToList() ??
                    new System.Collections.Generic.List<ClassificationQAQCState>()
            };
            return model;
        }

        /// <summary>
        /// Only the date and the user carry over, so the entry has Completed false, CompletedDate
        /// null and Type "StateBase". A null user stays null.
        /// </summary>
        private static StateBase ToModel(this BoreholeQAQCStateDto.History dto)
        {
            var model = new StateBase
            {
                DateModified = dto.dateModified,
                User = dto.user?.ToModel()
            };
            return model;
        }

        /// <summary>
        /// Copies field by field and renames firstName to firstname and lastName to lastname.
        /// </summary>
        private static StateUser ToModel(this BoreholeQAQCStateDto.User dto)
        {
            return new StateUser
            {
                _id = dto._id,
                username = dto.username,
                firstname = dto.firstName,
                lastname = dto.lastName,
                email = dto.email
            };
        }
    }
}
