/*
 * Message raised when saving a mineral group begins. It carries only the project ID and borehole
 * ID.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class SaveMineralGroupStarted : Message, IProjectSpecific, IBoreholeSpecific
    {
        public string ProjectId { get; }
        public string BoreholeId { get; }

        public SaveMineralGroupStarted(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        /// <summary>
        /// The type key passed to the Message base constructor; it differs from the failure and
        /// success keys.
        /// </summary>
        public const string Type = "SaveMineralGroupStarted";
    }
}
