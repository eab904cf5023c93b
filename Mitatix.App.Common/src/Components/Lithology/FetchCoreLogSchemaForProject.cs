/*
 * Loads a project's override schema for one core log type and turns it into the item list the
 * reducer stores. Execute does nothing unless the type key is already in state. Otherwise it
 * dispatches Started, reads the project's client id, asks the read model for the schema since
 * ModifiedDate, and dispatches Succeeded with the merged items or Failed with any exception thrown
 * along the way. The two CreateFromItem overloads build an item either from an override alone or
 * from a base rock type patched by an override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Lithology;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Lithology
{
    public class FetchCoreLogSchemaForProject : AsyncAction<AppState>
    {
        private readonly ICoreLogReadModel _coreLogReadModel;
        public const string Type = nameof(FetchCoreLogSchemaForProject);

        public string TypeKey { get; }
        public string ProjectId { get; }
        public DateTime? ModifiedDate { get; }

        public async override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // When the type key is unknown, no message is dispatched and the project's schema
            // state is left unchanged.
            if (!getState().CoreLogState.CoreLogTypes.ContainsKey(TypeKey))
                return;

            dispatch(new FetchCoreLogSchemaForProjectStarted(ProjectId, TypeKey));

            try
            {
                ProjectState project = AppStateSelectors.GetProject(getState(), ProjectId);

                CoreLogSchemaDTO dto =
                    await _coreLogReadModel.GetProjectSchema(project.ClientId, ProjectId, TypeKey, ModifiedDate)
                        .ConfigureAwait(false);

                // A null DTO is reported as a success with an empty list. The reducer replaces
                // stored items only when RockTypes.DidChange is set.
                if (dto == null)
                {
                    Cachable<IEnumerable<CoreLogItemDTO>> cache =
                        new Cachable<IEnumerable<CoreLogItemDTO>>(DateTime.Now, Enumerable.Empty<CoreLogItemDTO>(),
                            false);

                    dispatch(
                        new FetchCoreLogSchemaForProjectSucceeded(ProjectId, TypeKey, cache));
                }
                else
                {
                    List<CoreLogItemDTO> list = new List<CoreLogItemDTO>();

                    // For a non-whitelist schema, the type's base rock types are the starting
                    // point. An item with an override is merged with it, a visible item without
                    // one is kept as is, and a hidden item without one is dropped. For example, A
                    // visible, B hidden and C hidden with an override on C gives A and C.
                    if (!dto.IsWhitelist && getState().CoreLogState.CoreLogTypes.ContainsKey(TypeKey))
                    {
                        // ToDictionary throws on a repeated _id, which ends in the Failed message.
                        Dictionary<string, CoreLogItemDTO> rockTypes =
                            getState().CoreLogState.CoreLogTypes[TypeKey].Items
                                .ToDictionary(x => x._id, x => x);

                        foreach (var rockType in rockTypes)
                        {
                            if (dto.Items.ContainsKey(rockType.Key))
                            {
                                CoreLogItemDTO itemDTO = CreateFromItem(rockType.Value, dto.Items[rockType.Key]);
                                list.Add(itemDTO);
                            } else if (rockType.Value.Visible)
                            {
                                CoreLogItemDTO itemDTO = CreateFromItem(rockType.Value, null);
                                list.Add(itemDTO);
                            }
                        }
                    } else
                    {
                        // For a whitelist, or when the type has left state since the check above,
                        // only the overridden ids appear, built from the override fields alone.
                        foreach (var over in dto.Items)
                        {
                            CoreLogItemDTO itemDTO = CreateFromItem(over.Key, over.Value);
                            list.Add(itemDTO);
                        }
                    }
                    
                    
                    Cachable<IEnumerable<CoreLogItemDTO>> cashe =
                        new Cachable<IEnumerable<CoreLogItemDTO>>(DateTime.Now, list, true);

                    dispatch(new FetchCoreLogSchemaForProjectSucceeded(ProjectId, TypeKey, cashe));
                }
            }
            catch (Exception exception)
            {
                dispatch(new FetchCoreLogSchemaForProjectFailed(ProjectId, TypeKey, exception));
            }
        }

        /// <summary>
        /// Fields the override leaves empty take the default of their type, and Visible is not set.
        /// </summary>
        public static CoreLogItemDTO CreateFromItem(string id, CoreLogItemOverride itemOverride)
        {
            // Handle the inverse, where we are whitelisting, which means we are missing a rock type entirely
            return new CoreLogItemDTO
            {
                BaseColour = itemOverride.BaseColour.GetValueOrDefault(),
                _id = id,
                Pattern = itemOverride.Pattern,
                PatternColour = itemOverride.PatternColour.GetValueOrDefault(),
                ShortCode = itemOverride.ShortCode,
                Title = itemOverride.Title
            };
        }
        
        /// <summary>
        /// Copies the base rock type and lets the override replace BaseColour, Pattern and
        /// PatternColour only where it supplies a value. ShortCode and Title always come from the
        /// base, and Visible is left unset. For example, base colour 5 with override colour null
        /// and pattern "dots" gives colour 5 and pattern "dots".
        /// </summary>
        public static CoreLogItemDTO CreateFromItem(ICoreLogItem rockType, CoreLogItemOverride itemOverride)
        {
            CoreLogItemDTO itemDTO = new CoreLogItemDTO
            {
                BaseColour = rockType.BaseColour,
                _id = rockType._id,
                Pattern = rockType.Pattern,
                PatternColour = rockType.PatternColour,
                ShortCode = rockType.ShortCode,
                Title = rockType.Title
            };
            if (itemOverride != null)
            {    
                if (itemOverride.BaseColour.HasValue)
                    itemDTO.BaseColour = itemOverride.BaseColour.Value;

                if (itemOverride.Pattern != null)
                    itemDTO.Pattern = itemOverride.Pattern;
                
                if (itemOverride.PatternColour.HasValue)
                    itemDTO.PatternColour = itemOverride.PatternColour.Value;
            }

            return itemDTO;
        }

        /// <summary>
        /// ModifiedDate is passed unchanged to the read model's GetProjectSchema call in Execute.
        /// </summary>
        public FetchCoreLogSchemaForProject(ICoreLogReadModel coreLogReadModel, string projectId, string typeKey, DateTime? modifiedDate) 
            : base(nameof(FetchCoreLogSchemaForProject))
        {
            _coreLogReadModel = coreLogReadModel;
            TypeKey = typeKey;
            ProjectId = projectId;
            ModifiedDate = modifiedDate;
        }
    }
}
