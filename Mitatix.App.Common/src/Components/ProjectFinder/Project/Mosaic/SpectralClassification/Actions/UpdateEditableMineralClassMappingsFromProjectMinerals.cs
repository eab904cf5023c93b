/*
 * Recolours a borehole's editable mineral class mappings to match the project's mineral colours
 * and reports the outcome as messages. Execute reads the project and borehole from the current
 * state and returns without dispatching anything if either is missing, the project mineral groups
 * are absent, or the borehole has no mappings. Otherwise it dispatches Started and picks one
 * colour source: the project's editable used mineral groups if there are any, or else the project
 * mineral groups. A background task then runs the matching static helper over every mapping. The
 * helper sets Colour on the entries in place and reports whether any changed, which decides
 * between Success and Done; any exception leads to Failed.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.General;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    /// <summary>
    /// Updates the editable mineral colour mapping from project minerals
    /// </summary>
    internal class UpdateEditableMineralClassMappingsFromProjectMinerals : AsyncAction<AppState>
    {
        /// <summary>
        /// The type of action
        /// </summary>
        public const string Type = "UpdateEditableMineralClassMappingsFromProjectMinerals";

        /// <summary>
        /// Set once in the constructor; used for the state lookup and copied onto every message
        /// this action dispatches.
        /// </summary>
        private readonly string _projectId;
        private readonly string _boreholeId;

        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateEditableMineralClassMappingsFromProjectMinerals(string projectId, string boreholeId) : base(Type)
        {
            _boreholeId = boreholeId;
            _projectId = projectId;
        }

        /// <summary>
        /// The execute action
        /// </summary>
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // The state is read once, so every later check and the colour update work from this
            // one snapshot.
            AppState appState = getState();
            ProjectState project = AppStateSelectors.GetProject(appState, _projectId);
            BoreholeState borehole = AppStateSelectors.GetBorehole(appState, _boreholeId);

            // Returning here, and at the next two early exits, happens before Started, so no
            // message of any kind is dispatched.
            if(borehole == null || project == null)
                return;

            // This null check is needed even when the editable used groups end up as the colour
            // source.
            var projectMinerals = project.SpectralClassification.ProjectMineralGroups.Object;

            if(projectMinerals == null)
                return;

            // May be null or empty; in either case the project mineral groups become the colour
            // source.
            var editableUsedMinerals = project.SpectralClassification.EditableUsedMineralGroups.Object;
            var spectralClassificationState = borehole.SpectralClassification;
            
            // An empty mappings dictionary is treated the same as a missing one, so Started is
            // dispatched only when there is at least one filter entry to walk.
            if(spectralClassificationState.EditableMineralClassMappings.Object == null
                || spectralClassificationState.EditableMineralClassMappings.Object.Count == 0)
                return;

            dispatch(new UpdateEditableMineralClassMappingsFromProjectMineralsStarted(_projectId, _boreholeId));

            try
            {
                // The helpers walk the values of this dictionary, built from the borehole's
                // mappings, and set Colour on the entries they reach; the same dictionary instance
                // is sent with Success.
                var editableMineralClassMappings = new SafeDictionary<SpectralClassificationFilter, MvvmCross.Core.ViewModels.MvxObservableCollection<EditableMineralClassMappingDisplay>>(spectralClassificationState.EditableMineralClassMappings.Object);

                // Stays false unless a helper finds at least one entry whose colour differs from
                // its source, so Done is dispatched when nothing changed.
                bool shouldUpdate = false;

                // Editable used groups take precedence; the project mineral groups are the colour
                // source only when that list is null or holds no items.
                if (editableUsedMinerals == null || editableUsedMinerals.Count == 0)
                {
                    // Task.Run moves the nested title search off the calling thread; await
                    // rethrows any exception here, so it reaches the catch below.
                    shouldUpdate = await Task.Run(() => UpdateFromProjectMinerals(editableMineralClassMappings, projectMinerals));
                }
                else
                {
                    shouldUpdate = await Task.Run(() => UpdateFromEditableUsedMineralGroups(editableMineralClassMappings, editableUsedMinerals));
                }

                // The cast to Message gives both branches of the conditional one common type.
                dispatch(shouldUpdate
                        ? (Message) new UpdateEditableMineralClassMappingsFromProjectMineralsSuccess(_projectId, _boreholeId, editableMineralClassMappings)
                        : new UpdateEditableMineralClassMappingsFromProjectMineralsDone(_projectId, _boreholeId));
            }
            catch (Exception e)
            {
                // Catches failures from the dictionary construction and from either helper;
                // Started has already been dispatched by this point.
                dispatch(new UpdateEditableMineralClassMappingsFromProjectMineralsFailed(_projectId, _boreholeId, e));
            }
        }

        /// <summary>
        /// Updates the mineral legend from the editable used mineral groups
        /// </summary>
        public static bool UpdateFromEditableUsedMineralGroups(SafeDictionary<SpectralClassificationFilter, MvvmCross.Core.ViewModels.MvxObservableCollection<EditableMineralClassMappingDisplay>> mineralLegendContainer, IEnumerable<EditableUsedMineralGroupModel> projectMinerals)
        {
            var shouldUpdate = false;

            // A null container or a null source list returns false, which Execute turns into Done.
            if(mineralLegendContainer == null || projectMinerals == null)
                return shouldUpdate;

            // Every filter's collection is visited, so a mineral that appears under several
            // filters is recoloured in each of them.
            foreach (MvvmCross.Core.ViewModels.MvxObservableCollection<EditableMineralClassMappingDisplay> mineralLegend in mineralLegendContainer.Values)
            {
                foreach (EditableMineralClassMappingDisplay classification in mineralLegend)
                {
                    // A linear search by Title: if several groups share a title, the first one
                    // wins, and an entry with no matching title keeps its current colour.
                    EditableUsedMineralGroupModel projectMineral = projectMinerals.FirstOrDefault(x => x.Title == classification.Title);

                    // Entries whose colour already compares equal are skipped, so they neither get
                    // reassigned nor set the change flag.
                    if (projectMineral == null || projectMineral.Colour == classification.Colour)
                        continue;

                    shouldUpdate = true;
                    // The group's Colour object itself is assigned to the entry.
                    classification.Colour = projectMineral.Colour;
                }
            }

            // True when at least one entry was reassigned in any of the collections.
            return shouldUpdate;
        }
        
        /// <summary>
        /// Updates the mineral legend from the project minerals
        /// </summary>
        public static bool UpdateFromProjectMinerals(SafeDictionary<SpectralClassificationFilter, MvvmCross.Core.ViewModels.MvxObservableCollection<EditableMineralClassMappingDisplay>> mineralLegendContainer, IEnumerable<MineralGroup> projectMinerals)
        {
            var shouldUpdate = false;

            if(mineralLegendContainer == null || projectMinerals == null)
                return shouldUpdate;

            // Same walk as UpdateFromEditableUsedMineralGroups, but the source here stores its
            // colour as separate R, G and B values.
            foreach (MvvmCross.Core.ViewModels.MvxObservableCollection<EditableMineralClassMappingDisplay> mineralLegend in mineralLegendContainer.Values)
            {
                foreach (EditableMineralClassMappingDisplay classification in mineralLegend)
                {
                    // As in the other helper, the first group with an equal Title is used and
                    // unmatched entries are left alone.
                    var projectMineral = projectMinerals.FirstOrDefault(x => x.Title == classification.Title);
                    // A change is detected per channel. For example, a group with (10, 20, 30) and
                    // an entry showing (10, 20, 31) differ only in B, so the entry gets a new
                    // colour of (10, 20, 30).
                    if (projectMineral != null && (projectMineral.R != classification.Colour.R
                                                   || projectMineral.G != classification.Colour.G
                                                   || projectMineral.B != classification.Colour.B))
                    {
                        shouldUpdate = true;
                        // A new HaveColour is built from the group's three channel values and
                        // replaces the entry's colour.
                        classification.Colour = new IXTADOR.Shared.Services.General.Colour.HaveColour
                        {
                            R = projectMineral.R.Value,
                            G = projectMineral.G.Value,
                            B = projectMineral.B.Value
                        };
                    }
                }
            }

            // False when every matched entry already had the group's channel values.
            return shouldUpdate;
        }
    }

    /// <summary>
    /// Indicates the start of updating the editable mineral class mapping colours from the project minerals
    /// </summary>
    public class UpdateEditableMineralClassMappingsFromProjectMineralsStarted : Message, IBoreholeSpecific, IProjectSpecific
    {
        /// <summary>
        /// Action type
        /// </summary>
        public new const string Type = "UpdateEditableMineralClassMappingsFromProjectMineralsStarted";

        /// <summary>
        /// The project Id
        /// </summary>
        public string ProjectId { get; }

        /// <summary>
        /// The borehole Id
        /// </summary>
        public string BoreholeId { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateEditableMineralClassMappingsFromProjectMineralsStarted(string projectId, string boreholeId) 
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
    }

    /// <summary>
    /// Indicates that the colour update from project minerals action has run but there was no update
    /// </summary>
    public class UpdateEditableMineralClassMappingsFromProjectMineralsDone : Message, IBoreholeSpecific, IProjectSpecific
    {
        /// <summary>
        /// Action type
        /// </summary>
        public new const string Type = "UpdateEditableMineralClassMappingsFromProjectMineralsDone";

        /// <summary>
        /// The project Id
        /// </summary>
        public string ProjectId { get; }

        /// <summary>
        /// The borehole Id
        /// </summary>
        public string BoreholeId { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateEditableMineralClassMappingsFromProjectMineralsDone(string projectId, string boreholeId) 
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
    }

    /// <summary>
    /// Indicates the successful update of the editable mineral class mapping colours from the project minerals
    /// </summary>
    public class UpdateEditableMineralClassMappingsFromProjectMineralsSuccess : Message, IBoreholeSpecific, IProjectSpecific
    {
        /// <summary>
        /// Action type
        /// </summary>
        public new const string Type = "UpdateEditableMineralClassMappingsFromProjectMineralsSuccess";

        /// <summary>
        /// The project Id
        /// </summary>
        public string ProjectId { get; }

        /// <summary>
        /// The borehole Id
        /// </summary>
        public string BoreholeId { get; }

        /// <summary>
        ///  The set of colour mappings, these get updated 
        /// </summary>
        public SafeDictionary<SpectralClassificationFilter, MvvmCross.Core.ViewModels.MvxObservableCollection<EditableMineralClassMappingDisplay>> EditableMineralClassMappings { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateEditableMineralClassMappingsFromProjectMineralsSuccess(string projectId, string boreholeId, SafeDictionary<SpectralClassificationFilter, MvvmCross.Core.ViewModels.MvxObservableCollection<EditableMineralClassMappingDisplay>> editableMineralClassMappings)
            : base(Type)
        {
            // The ids on every message in this family come from the same action fields, so Started
            // and its outcome carry matching pairs.
            ProjectId = projectId;
            BoreholeId = boreholeId;
            // Holds the same dictionary the helper walked, with its recoloured entries.
            EditableMineralClassMappings = editableMineralClassMappings;
        }
    }
    
    /// <summary>
    /// Indicates the failed attempt to update the mineral colour mapping from project minerals
    /// </summary>
    public class UpdateEditableMineralClassMappingsFromProjectMineralsFailed : Message, IBoreholeSpecific, IProjectSpecific
    {
        /// <summary>
        /// Action type
        /// </summary>
        public new const string Type = "UpdateEditableMineralClassMappingsFromProjectMineralsFailed";

        /// <summary>
        /// The project Id
        /// </summary>
        public string ProjectId { get; }

        /// <summary>
        /// The borehole Id
        /// </summary>
        public string BoreholeId { get; }

        /// <summary>
        /// The exception that caused the failed attempt
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public UpdateEditableMineralClassMappingsFromProjectMineralsFailed(string projectId, string boreholeId, Exception exception) 
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            // Whatever exception ended the try block in Execute, including one rethrown from the
            // background task.
            Exception = exception;
        }
    }
}
