/*
 * Defines an immutable message that carries a project id, a borehole id and a BoreholeQAQCState,
 * and tags itself with its type string through the Message base.
 */
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    internal class ApplyQAQCStateMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        /// <summary>
        /// Handed to the Message base constructor as this message's type tag.
        /// </summary>
        public const string Type = "ApplyQAQCStateMessage";

        public ApplyQAQCStateMessage(string projectId, string boreholeId, BoreholeQAQCState qaqcState) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            QaqcState = qaqcState;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public BoreholeQAQCState QaqcState { get; }
    }
}
