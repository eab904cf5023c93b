/*
 * Builds the service path used to add a mineral group to a given project.
 */
namespace IXTADOR.Shared.Services.Mineral
{
    public static class MineralUrlResolver 
    {
        public static string GetAddMineralGroupUrl(string projectId)
        {
            return $@"/minerallookup/v1/mineralgroup/project/{projectId}";
        }
    }
}
