/*
 * Saves and loads a template of type T for one sensor, identified together with box, borehole and
 * project ids.
 */
using IXTADOR.Shared.Services;

namespace Mitatix.App.SPA.Host.Services
{
    public interface ITemplateService<T>
    {
        void SaveTemplate(Sensor sensor, string boxId, string boreholeId, string projectId, T template);
        T LoadTemplate(Sensor sensor, string boxId, string boreholeId, string projectId);
    }
}
