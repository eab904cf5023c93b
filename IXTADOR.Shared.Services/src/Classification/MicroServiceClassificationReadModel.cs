/*
 * Fetches classification mappings for either one borehole or a whole project: each overload
 * resolves a URL through ClassificationUrlResolver and passes it to the injected request
 * interface, which returns the mappings as a list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;

namespace IXTADOR.Shared.Services.Classification;

/// <summary>
/// Reads classification mappings through the shared request interface; the URL decides project or
/// borehole scope.
/// </summary>
public class MicroServiceClassificationReadModel(IMicroServiceRequestInterface requestInterface) : IClassificationReadModel
{
    private IMicroServiceRequestInterface _requestInterface = requestInterface;
    
    /// <summary>
    /// Borehole-scoped lookup; it differs from the project-only overload below only in the URL it
    /// resolves.
    /// </summary>
    public async Task<List<ClassificationMapping>> GetClassification(string projectId, string boreholeId)
    {
        string url = ClassificationUrlResolver.GetMineralClassificationUrl(projectId, boreholeId);

        return await _requestInterface.Request<List<ClassificationMapping>>(url);
    }
    
    public async Task<List<ClassificationMapping>> GetClassification(string projectId)
    {
        // Project scope is chosen by calling the resolver without a borehole id.
        string url = ClassificationUrlResolver.GetMineralClassificationUrl(projectId);

        return await _requestInterface.Request<List<ClassificationMapping>>(url);
    }
}
