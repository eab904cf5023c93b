/*
 * Exports a spectral image for a box, identified by project, borehole and box ids, using a sensor
 * and a classification group.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;

namespace Mitatix.App.Common.Services.Spectral
{
    public interface ISpectralImageExporter
    {
        string Export(string _projectId, string _boreholeId, string _boxId, Sensor sensor, ClassificationGroup classificationGroup);
    }
}
