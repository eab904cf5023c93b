/*
 * Message raised when saving a mineral group succeeds. It carries the project ID, the borehole ID
 * and the mineral group.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class SaveMineralGroupSuccess : Message, IProjectSpecific, IBoreholeSpecific
    {
        public string ProjectId { get; }
        public string BoreholeId { get; }
        /// <summary>
        /// The constructor's savedMineralGroup argument is exposed under this name.
        /// </summary>
        public MineralGroup MineralGroup { get; }

        public SaveMineralGroupSuccess(string projectId, string boreholeId, MineralGroup savedMineralGroup) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            MineralGroup = savedMineralGroup;
        }

        /// <summary>
        /// The type key passed to the Message base constructor.
        /// </summary>
        public const string Type = "SaveMineralGroupSuccess";
    }
}
