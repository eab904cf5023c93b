/*
 * Copies the boundaries a boundary data provider holds for one borehole into an annotation group,
 * either a new linear group or an existing target group whose definitions are kept. Execute waits
 * for the provider to have data and maps each schema item to an annotation definition, reusing an
 * existing one when the titles match. It turns each boundary into an annotation instance, saves
 * the group definition through SaveAnnotationGroupDefinitionAction, then writes the instances as
 * the borehole's annotation collection and puts the result into state. Until the saved group
 * supplies ids, instances carry the definition name in DefinitionId. Results go to the success and
 * failure callbacks, but several early exits call neither.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.BoundaryData;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class CopyBoundaryDataAction: AsyncAction<AppState>
    {
        public const string Type = "CopyBoundaryDataAction";
        private readonly BoundaryViewConfig _boundaryViewConfig;
        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly string _reportType;
        private readonly string _newName;
        private readonly AnnotationGroupDefinition _targetGroup;
        private readonly IBoundaryDataProviderFactory _providerFactory;
        private readonly Action<Exception> _failureAction;
        private readonly Action _successAction;


        public CopyBoundaryDataAction(BoundaryViewConfig boundaryViewConfig, string reportType, AnnotationGroupDefinition targetGroup, string name, string projectId, string boreholeId, Action successAction, Action<Exception> failureAction): base(Type)
        {
            _boundaryViewConfig = boundaryViewConfig;
            _newName = name;
            _targetGroup = targetGroup;
            _projectId = projectId;
            _boreholeId = boreholeId;
            _reportType = reportType;
            _failureAction = failureAction;
            _successAction = successAction;
            // The factory is resolved from the MvvmCross container when the action is built, so it
            // must already be registered then; the metadata service is only resolved near the end
            // of Execute.
            _providerFactory = Mvx.Resolve<IBoundaryDataProviderFactory>();
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            var project = AppStateSelectors.GetProject(getState(), _projectId);
            
            // With no matching project in state nothing else runs and neither callback is called.
            if (project != null)
            {
                var provider = _providerFactory.GetProvider(_boundaryViewConfig, _projectId, _boreholeId);
                provider.Refresh();
                // Polls at most ten more times, a second apart, so the wait is about ten seconds;
                // if the provider still has no data, Execute ends without calling either callback.
                for (var i = 0; i < 10 && !provider.HasData; i++)
                {
                    await Task.Delay(1000);
                    provider.Refresh();
                }

                if (provider.HasData)
                {
                    var newAnnotationDefinitions = new List<AnnotationDefinition>();
                    AnnotationGroupDefinition newAnnotationGroup = null;

                    // Keys are schema or definition ids and values are definition names; names
                    // stand in for ids because new definitions have no ids until the group is
                    // saved.
                    var oldToNewNames = new Dictionary<string, string>();
                    var counter = 1;
                    if (_targetGroup != null)
                    {
                        //copy existing
                        newAnnotationGroup = _targetGroup;
                        foreach (var oldDefinition in _targetGroup.AnnotationDefinitions)
                        {
                            // A schema item whose title equals one of these names is matched to
                            // that existing definition instead of getting a duplicate.
                            oldToNewNames.Add(oldDefinition._id, oldDefinition.Name);
                        }
                        // A copy of the list, so new definitions are appended without touching the
                        // target group's own list until it is assigned back before saving.
                        newAnnotationDefinitions = _targetGroup.AnnotationDefinitions.ToList();
                    }
                    else
                    {
                        // The name falls back to the view title plus " copy" when no name is
                        // given.
                        newAnnotationGroup = new AnnotationGroupDefinition
                        {
                            AnnotationType = AnnotationTypeEnum.Linear,
                            Name = _newName ?? $"{_boundaryViewConfig.Title} copy",
                            ProjectId = _projectId,
                            AnnotationDefinitions = newAnnotationDefinitions
                        };
                        // Any other report type, including null, makes the group a borehole zones
                        // group.
                        if ("Lithology" == _reportType)
                        {
                            newAnnotationGroup.SetAsLithology();
                        }
                        else if ("Boundary Report" == _reportType)
                        {
                            newAnnotationGroup.SetAsReport();
                        }
                        else
                        {
                            newAnnotationGroup.SetAsBoreholeZones();
                        }
                    }

                    //copy new definitions from schema
                    foreach (var item in provider.SchemaItems)
                    {
                        // ContainsValue also sees names added earlier in this loop, so two schema
                        // items with the same title share one definition.
                        if (oldToNewNames.ContainsValue(item.Title))
                        {
                            oldToNewNames[item.Id] = item.Title;
                        }
                        else
                        {
                            var name = item.Title;
                            // A title of '#' plus six characters is treated as a bare colour code
                            // and replaced with the next sequential name not already in use, such
                            // as Class1, then Class2.
                            if (item.Title.StartsWith("#") && item.Title.Length == 7)
                            {
                                // Example: with Class1 already in use and counter at 1, the loop
                                // moves to 2, the item is named Class2, and counter becomes 3 for
                                // the next colour-code title.
                                while (oldToNewNames.ContainsValue($"Class{counter}"))
                                    counter++;
                                name = $"Class{counter}";
                                counter++;
                            }

                            // Only the red, green and blue parts of each colour are copied, and a
                            // missing pattern colour stays null.
                            var def = new AnnotationDefinition
                            {
                                AnnotationGroupId = null,
                                AnnotationType = AnnotationTypeEnum.Linear,
                                Name = name,
                                ProjectId = _projectId,
                                Colour = new HaveColour() { R = item.BackgroundColour.R, G = item.BackgroundColour.G, B = item.BackgroundColour.B },
                                Pattern = item.Pattern,
                                PatternColour = item.PatternColour == null
                                    ? null
                                    : new HaveColour() { R = item.PatternColour.R, G = item.PatternColour.G, B = item.PatternColour.B },
                                ShortCode = item.ShortCode
                            };
                            newAnnotationDefinitions.Add(def);
                            // Add throws if this schema id is already a key, and that exception
                            // leaves Execute, since this part is outside the try block.
                            oldToNewNames.Add(item.Id, name);
                        }
                    }


                    //create new annotations
                    var newAnnotationInstances = new List<AnnotationInstance>();
                    foreach (var item in provider.Boundaries)
                    {
                        // Boundaries without a schema id are left out of the copy.
                        if(item.SchemaId != null)
                        {
                            var newInstance = new AnnotationInstance
                            {
                                BoreholeId = _boreholeId,
                                ProjectId = _projectId,
                                AnnotationGroupId = newAnnotationGroup._id,
                                StartDepth = item.From,
                                EndDepth = item.To,
                                Description = item.Description
                            };
                            // An unknown schema id ends the whole action: nothing is saved and
                            // neither callback runs.
                            if (!oldToNewNames.ContainsKey(item.SchemaId))
                                return;
                            // For now this holds the definition name, not an id.
                            newInstance.DefinitionId = oldToNewNames[item.SchemaId];
                            newAnnotationInstances.Add(newInstance);
                        }
                    }

                    Exception error = null;
                    newAnnotationGroup.AnnotationDefinitions = newAnnotationDefinitions;
                    // Runs the save inline; its success callback replaces the local group with the
                    // saved one, whose definitions carry ids, and its failure callback stores the
                    // error for the check below.
                    await new SaveAnnotationGroupDefinitionAction(newAnnotationGroup, null, savedGroupDefinition => newAnnotationGroup = savedGroupDefinition, (exception) => error = exception).Execute(dispatch, getState, cancellationToken);
                    if (error != null)
                    {
                        _failureAction?.Invoke(error);
                        return;
                    }
                    //need to rename the names to the ids
                    foreach (var newAnnotationInstance in newAnnotationInstances)
                    {
                        // Matches by name, so the first saved definition with that name is used;
                        // if none matches, Execute returns without creating the collection or
                        // calling a callback.
                        var definition = newAnnotationGroup.AnnotationDefinitions.FirstOrDefault(x => x.Name == newAnnotationInstance.DefinitionId);
                        if (definition == null)
                            return;
                        newAnnotationInstance.DefinitionId = definition._id;
                        // Set again because a new group only gets its id from the save.
                        newAnnotationInstance.AnnotationGroupId = newAnnotationGroup._id;
                    }

                    try
                    {
                        var service = Mvx.Resolve<IBoreholeMetadataService>();
                        // For an existing group, the borehole's current annotations in it are
                        // deleted first, so the new set replaces them rather than adding to them;
                        // this call returns an error instead of throwing one.
                        if (_targetGroup != null)
                        {
                            //need to remove all the old annotations from this group in case we are overwriting
                            error = await service.DeleteAnnotationCollection(new AnnotationGroupInstance
                            {
                                AnnotationGroupId = newAnnotationGroup._id,
                                BoreholeId = _boreholeId,
                                ProjectId = _projectId
                            });
                            if (error != null)
                            {
                                _failureAction?.Invoke(error);
                                return;
                            }
                        }
                        // An exception from either service call, or from the dispatches, lands in
                        // the catch and goes to the failure callback.
                        var groupInstance = await service.CreateAnnotationCollection(new AnnotationGroupInstance
                        {
                            AnnotationGroupId = newAnnotationGroup._id,
                            Annotations = newAnnotationInstances,
                            BoreholeId = _boreholeId,
                            ProjectId = _projectId
                        });
                        
                        // The returned instance, with its unpublished changes, and its annotations
                        // go straight into state, so the view reflects the copy without having to
                        // fetch it again.
                        dispatch(new AnnotationGroupPublishedInstancesChanged(_projectId, newAnnotationGroup._id, new AnnotationGroupPublishChangeResponse { Boreholes = { groupInstance } }));
                        dispatch(new FetchAnnotationInstancesForGroupSucceeded(new AnnotationGroupInstanceRequest
                        {
                            BoreholeId = _boreholeId,
                            ProjectId = _projectId,
                            AnnotationGroupId = newAnnotationGroup._id
                        }, new AnnotationGroupInstanceVersion{Annotations = groupInstance.Annotations}));

                        // Success is reported only after both dispatches.
                        _successAction?.Invoke();
                    }
                    catch (Exception e)
                    {
                        _failureAction?.Invoke(e);
                    }
                }
            }
        }
    }
}
