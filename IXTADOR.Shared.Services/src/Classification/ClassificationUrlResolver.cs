/*
 * Builds relative request paths under /minerallookup/v1 for project mineral groups, mineral
 * classifications and classification products. Each method only interpolates its arguments into a
 * fixed template, with no escaping or checks, so ids must already be valid path segments.
 */
namespace IXTADOR.Shared.Services.Classification;

public static class ClassificationUrlResolver
{
    public static string GetProjectMineralGroupUrl(string projectId)
    {
        return $"/minerallookup/v1/projectmineralgroup/{projectId}";
    }

    public static string GetProjectUsedMineralGroupUrl(string projectId)
    {
        return $"/minerallookup/v1/projectmineralgroup/{projectId}/used";
    }

    public static string GetEditedProjectUsedMineralGroupUrl(string projectId)
    {
        return $"/minerallookup/v1/projectmineralgroup/{projectId}/used/edit";
    }

    public static string GetMineralClassificationUrl(string projectId, string boreholeId)
    {
        return $"/minerallookup/v1/mineralClassification/projectId/{projectId}/boreholeId/{boreholeId}";
    }

    /// <summary>
    /// This overload addresses the whole project rather than one borehole.
    /// </summary>
    public static string GetMineralClassificationUrl(string projectId)
    {
        return $"/minerallookup/v1/mineralClassification/projectId/{projectId}";
    }

    /// <summary>
    /// The ints are written in decimal, for example sensor 2 and libraryFileTypeId 5 give
    /// ".../sensor/2/libraryFileTypeId/5".
    /// </summary>
    public static string GetMineralClassificationProductUrl(string projectId, string boreholeId, int sensor, int libraryFileTypeId)
    {
        return $"/minerallookup/v1/mineralClassificationProduct/projectId/{projectId}/boreholeId/{boreholeId}/sensor/{sensor}/libraryFileTypeId/{libraryFileTypeId}";
    }

    public static string GetMineralClassificationProjectProductStatusUrl(string projectId)
    {
        // The path ends in "/applied" under a status segment.
        return $"/minerallookup/v1/mineralClassificationProduct/status/project/{projectId}/applied";
    }
}
