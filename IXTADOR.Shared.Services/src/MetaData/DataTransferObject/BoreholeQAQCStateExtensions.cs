using System.Linq;

namespace IXTADOR.Shared.Services.MetaData.DataTransferObject
{
    /// <summary>
    /// Model to wire mapping. A missing DepthPoints or DepthSegmentEditing stays null; their
    /// History lists and both QA lists must be non-null, or this throws.
    /// </summary>
    public static class BoreholeQAQCStateExtensions
    {
        public static BoreholeQAQCStateDto ToDto(this IBoreholeQAQCState state)
        {
            var stateDto = new BoreholeQAQCStateDto
            {
                _id = state._id,
                projectId = state.ProjectId,
                depthPoints = state.DepthPoints == null ? null : new BoreholeQAQCStateDto.Depthpoints
                {
                    completed = state.DepthPoints.Completed,
                    dateModified = state.DepthPoints.DateModified,
                    history = state.DepthPoints.History.Select(x => x.ToDto()).ToArray()
                },
                depthsegmentediting = state.DepthSegmentEditing == null ? null : new BoreholeQAQCStateDto.Depthsegmentediting
                {
                    completed = state.DepthSegmentEditing.Completed,
                    dateModified = state.DepthSegmentEditing.DateModified,
                    history = state.DepthSegmentEditing.History.Select(x => x.ToDto()).ToArray()
                },
                coreLogging = state.CoreLogging.ToArray(),
                spectralClassification = state.SpectralClassification.ToArray()
            };
            return stateDto;
        }

        /// <summary>
        /// Only date and user go into a history entry, so Completed, CompletedDate, Type and the
        /// ids are dropped. A null User stays null.
        /// </summary>
        private static BoreholeQAQCStateDto.History ToDto(this StateBase state)
        {
            return new BoreholeQAQCStateDto.History
            {
                dateModified = state.DateModified,
                user = state.User == null ? null : new BoreholeQAQCStateDto.User
                {
                    _id = state.User._id,
                    username = state.User.username,
                    firstName = state.User.firstname,
                    lastName = state.User.lastname,
                    email = state.User.email
                }
            };
        }
    }
}
