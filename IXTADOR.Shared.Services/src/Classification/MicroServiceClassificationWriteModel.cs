/*
 * Sends mineral classification changes to a remote service through the injected request interface.
 * Each method takes the same steps: it builds the URL with ClassificationUrlResolver, converts the
 * mappings with ToSaveFormat when there is a body, and sends a PUT or DELETE. It then awaits
 * ThrowIfNotSuccess and returns IsSuccessStatusCode. No state is kept between calls, apart from
 * the interface itself.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.General.Extensions;

namespace IXTADOR.Shared.Services.Classification;

public class MicroServiceClassificationWriteModel(IMicroServiceRequestInterface requestInterface) : IClassificationWriteModel
{
    private readonly IMicroServiceRequestInterface _requestInterface = requestInterface;

    /// <summary>
    /// Uses the project-level URL, so the mappings are not tied to any borehole.
    /// </summary>
    public async Task<bool> SetProjectClassification(string projectId, List<ClassificationMapping> classifications)
    {
        string url = ClassificationUrlResolver.GetMineralClassificationUrl(projectId);

        List<ClassificationMineralMappingSaveFormat> payload = classifications.ToSaveFormat();

        HttpResponseMessage response = await _requestInterface.PutData(url, payload);
        // This is awaited before the status is read, so failure handling happens in this extension
        // and not in the bool the caller gets.
        await response.ThrowIfNotSuccess();

        return response.IsSuccessStatusCode;
    }
    
    /// <summary>
    /// Same as SetProjectClassification, except that the URL also carries the borehole id.
    /// </summary>
    public async Task<bool> SetClassification(string projectId, string boreholeId, List<ClassificationMapping> classifications)
    {
        string url = ClassificationUrlResolver.GetMineralClassificationUrl(projectId, boreholeId);

        List<ClassificationMineralMappingSaveFormat> payload = classifications.ToSaveFormat();

        HttpResponseMessage response = await _requestInterface.PutData(url, payload);
        await response.ThrowIfNotSuccess();

        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// The Sensor enum is cast to its int value for the URL. The DELETE has no body.
    /// </summary>
    public async Task<bool> DeleteDownStreamProducts(string projectId, string boreholeId, Sensor sensor, int libraryFileTypeId)
    {
        string url = ClassificationUrlResolver.GetMineralClassificationProductUrl(projectId, boreholeId, (int)sensor, libraryFileTypeId);

        HttpResponseMessage response = await _requestInterface.DeleteData(url);
        await response.ThrowIfNotSuccess();
        
        return response.IsSuccessStatusCode;
    }
}
