/*
 * Keeps box mask templates in memory in a two-level dictionary, keyed first by project id and then
 * by sensor. SaveTemplate creates a project's inner dictionary on first use and then adds or
 * replaces that sensor's entry. LoadTemplate reads the entry back, returning null when the project
 * id is null or either key is missing. The box and borehole ids are accepted by both methods but
 * play no part in lookup, so every box in a project shares one template per sensor.
 */
using IXTADOR.Shared.Services;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Common;
using System.Collections.Generic;
using System;

namespace Mitatix.App.SPA.Host.Services
{

    /// <summary>
    /// Hold the boxmask in memory per project
    /// </summary>
    public class BoxMaskTemplateService : ITemplateService<BoxMaskTemplate>
    {

        private readonly Dictionary<string, Dictionary<Sensor, BoxMaskTemplate>> _boxMaskTemplates = new Dictionary<string, Dictionary<Sensor, BoxMaskTemplate>>();


        public BoxMaskTemplate LoadTemplate(Sensor sensor, string boxId, string boreholeId, string projectId)
        {
            if (projectId is null)
            {
                return null;
            }
            if (_boxMaskTemplates.ContainsKey(projectId))
            {
                var boxMasksForProject = _boxMaskTemplates[projectId];
                if (boxMasksForProject.ContainsKey(sensor))
                {
                    return boxMasksForProject[sensor];
                }
            }

            return null;
        }

        /// <summary>
        /// Saving a null template is allowed and stores null, which LoadTemplate then returns just
        /// as it would for a missing entry.
        /// </summary>
        public void SaveTemplate(Sensor sensor, string boxId, string boreholeId, string projectId, BoxMaskTemplate template)
        {
            if (projectId is null)
            {
                throw new ArgumentNullException($"{nameof(projectId)} cannot be null");
            }

            Dictionary<Sensor, BoxMaskTemplate> boxMasksForProject;
            if (_boxMaskTemplates.ContainsKey(projectId))
            {
                boxMasksForProject = _boxMaskTemplates[projectId];
            }
            else
            {
                boxMasksForProject = new Dictionary<Sensor, BoxMaskTemplate>();
                _boxMaskTemplates.Add(projectId, boxMasksForProject);
            }

            // A second save for the same project and sensor overwrites the first, so only the
            // latest template is kept.
            if (boxMasksForProject.ContainsKey(sensor))
            {
                boxMasksForProject[sensor] = template;
            }
            else
            {
                boxMasksForProject.Add(sensor, template);
            }
        }

    }
}
