/*
 * Reads and saves a project's borehole groups through the injected request interface, using the
 * path clientresources/v1/project/{projectId}/grouping. Reading returns whatever list the service
 * sends back. Saving maps the group to its lower-camel save format and posts it. It then copies
 * the _id from the first returned record onto the caller's object, so the passed instance is
 * changed and returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.General;

namespace IXTADOR.Shared.Services.ClientResources
{
    public class MicroserviceBoreholeGroupReadWriteModel : IBoreholeGroupReadWriteModel, IBoreholeGroupReadModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicroserviceBoreholeGroupReadWriteModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<IList<BoreholeGroups>> GetBoreholeGroups(string projectId)
        {

            // A null or empty projectId leaves an empty segment in the path.
            var endpoint = $"clientresources/v1/project/{projectId}/grouping";
            IList<BoreholeGroups> boreholeGroups = await _requestInterface.Request<IList<BoreholeGroups>>(endpoint);
            return boreholeGroups;
        }

        public async Task<BoreholeGroups> SaveBoreholeGroup(BoreholeGroups boreholeGroup)
        {
            var endpoint = $"clientresources/v1/project/{boreholeGroup.ProjectId}/grouping";
            var result =
                await _requestInterface.SaveData(endpoint, MapBoreholeGroupToSaveFormat(boreholeGroup), false);
            // First() throws InvalidOperationException when the service returns no records. Any
            // records after the first are ignored.
            boreholeGroup._id = result.First()._id;

            return boreholeGroup;
        }

        /// <summary>
        /// Copies the six fields by hand into lower-camel names. Since _id is included, a group
        /// that already has an id sends it with the save, and a new group sends its unset value.
        /// </summary>
        private BoreholeGroupsSaveDeleteFormat MapBoreholeGroupToSaveFormat(BoreholeGroups boreholeGroup)
        {
            return new BoreholeGroupsSaveDeleteFormat()
            {
                _id = boreholeGroup._id,
                title = boreholeGroup.Title,
                projectId = boreholeGroup.ProjectId,
                boreholes = boreholeGroup.Boreholes,
                description = boreholeGroup.Description,
                keywords = boreholeGroup.Keywords
            };
        }
    }

}
