using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    /// <summary>
    /// Selects the minerals from the projects minerals
    /// </summary>
    internal class SelectMineralGroupsFromProjectMinerals : AsyncAction<AppState>
    {
        /// <summary>
        /// The action type
        /// </summary>
        public const string Type = "SelectMineralGroupsFromProjectMinerals";

        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly SpectralClassificationFilter _filter;
        private readonly List<MineralGroupDisplayModel> _selectedMinerals;

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectMineralGroupsFromProjectMinerals(string projectId, string boreholeId, SpectralClassificationFilter filter, List<MineralGroupDisplayModel> selectedMinerals)
             : base(Type)
        {
            _boreholeId = boreholeId;
            _projectId = projectId;
            _filter = filter;
            _selectedMinerals = selectedMinerals;
        }

        /// <summary>
        /// The execute method
        /// </summary>
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                // Started goes out before any state is read, so every Done, Success or Failed for
                // this action follows a Started.
                dispatch(new SelectMineralGroupsFromProjectMineralsStarted(_projectId, _boreholeId));

                IEnumerable<EditableMineralClassMappingDisplay> state = GetSelectedMineralClassMappings(_projectId, _boreholeId, _filter, _selectedMinerals, getState);

                // Null means the project, the borehole, the mapping container or the entry for
                // this filter is missing, and that is reported as Done. An empty list is not null,
                // so a selection with no title matches is still reported as Success with no
                // minerals.
                if (state == null)
                {
                    dispatch(new SelectMineralGroupsFromProjectMineralsDone(_projectId, _boreholeId));
                    return;
                }

                dispatch(new SelectMineralGroupsFromProjectMineralsSuccess(_projectId, _boreholeId, state));
            }
            catch (Exception e)
            {
                // Any exception in the lookup ends up here, for example a null selection list or a
                // borehole without a spectral classification. The caller never sees it thrown.
                dispatch(new SelectMineralGroupsFromProjectMineralsFailed(_projectId, _boreholeId, e));
            }
        }

        /// <summary>
        /// Returns the borehole's editable mappings for one filter whose titles appear in the
        /// selection, or null if there is nothing to select from.
        /// </summary>
        private static IEnumerable<EditableMineralClassMappingDisplay> GetSelectedMineralClassMappings(string projectId, string boreholeId, SpectralClassificationFilter filter, List<MineralGroupDisplayModel> selectedMinerals, Func<AppState> getState)
        {
            List<EditableMineralClassMappingDisplay> list = new List<EditableMineralClassMappingDisplay>();
            AppState state = getState();
            var project = AppStateSelectors.GetProject(state, projectId);
            var borehole = AppStateSelectors.GetBorehole(state, projectId, boreholeId);

            if (project == null || borehole == null)
                return null;

            var container = borehole.SpectralClassification.EditableMineralClassMappings.Object;
            if (container == null)
                return null;

            // Only mappings stored under this exact filter key are considered. Mappings under
            // other filters of the same borehole are ignored.
            if (!container.TryGetValue(filter, out var classifications))
                return null;

            foreach (var map in classifications)
            {
                // Membership is by Title alone. A mapping is kept if any selected group has the
                // same title, and each matching mapping is added once however many selected groups
                // share that title.
                if (selectedMinerals.FirstOrDefault(y => y.Title == map.Title) != null)
                    list.Add(map);
            }

            // The result keeps the order of the borehole's mappings, not the order of the
            // selection. For example, mappings A, B, C with selection C, A give A, C.
            return list;
        }
    }

    /// <summary>
    /// Indicates the start of the select mineral groups from project minerals part to the
    /// component app state
    /// </summary>
    public class SelectMineralGroupsFromProjectMineralsStarted : Message, IProjectSpecific, IBoreholeSpecific
    {
        /// <summary>
        /// The type of message
        /// </summary>
        public new const string Type = "SelectMineralGroupsFromProjectMineralsStarted";

        /// <summary>
        /// The borehole id
        /// </summary>
        public string BoreholeId { get; }

        /// <summary>
        /// The project in which the borehole sits under
        /// </summary>
        public string ProjectId { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectMineralGroupsFromProjectMineralsStarted(string projectId, string boreholeId)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
    }


    /// <summary>
    /// Indicates that the select mineral groups from project minerals action has run
    /// but there was nothing to select
    /// </summary>
    public class SelectMineralGroupsFromProjectMineralsDone : Message, IProjectSpecific, IBoreholeSpecific
    {
        /// <summary>
        /// The type of message
        /// </summary>
        public new const string Type = "SelectMineralGroupsFromProjectMineralsDone";

        /// <summary>
        /// The borehole id
        /// </summary>
        public string BoreholeId { get; }

        /// <summary>
        /// The project in which the borehole sits under
        /// </summary>
        public string ProjectId { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectMineralGroupsFromProjectMineralsDone(string projectId, string boreholeId)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
    }
    /// <summary>
    /// Indicates that selecting the mineral groups has been successful and the result
    /// should be added to the current spectral classification mineral collection
    /// </summary>
    public class SelectMineralGroupsFromProjectMineralsSuccess : Message, IProjectSpecific, IBoreholeSpecific
    {
        /// <summary>
        /// The type of message
        /// </summary>
        public new const string Type = "SelectMineralGroupsFromProjectMineralsSuccess";

        /// <summary>
        /// The project in which the borehole sits under
        /// </summary>
        public string ProjectId { get; }

        /// <summary>
        /// The borehole id
        /// </summary>
        public string BoreholeId { get; }

        /// <summary>
        /// The minerals
        /// </summary>
        public IEnumerable<EditableMineralClassMappingDisplay> Minerals { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectMineralGroupsFromProjectMineralsSuccess(string projectId, string boreholeId, IEnumerable<EditableMineralClassMappingDisplay> minerals)
             : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Minerals = minerals;
        }
    }

    /// <summary>
    /// Indicates that selecting the mineral groups from the project minerals has failed
    /// </summary>
    public class SelectMineralGroupsFromProjectMineralsFailed : Message, IProjectSpecific, IBoreholeSpecific
    {
        /// <summary>
        /// The type of message.
        /// </summary>
        public new const string Type = "SelectMineralGroupsFromProjectMineralsFailed";

        /// <summary>
        /// The borehole id
        /// </summary>
        public string BoreholeId { get; }

        /// <summary>
        /// The project in which the borehole sits under
        /// </summary>
        public string ProjectId { get; }

        /// <summary>
        /// The exception
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectMineralGroupsFromProjectMineralsFailed(string projectId, string boreholeId, Exception exception)
             : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
        }
    }

}
