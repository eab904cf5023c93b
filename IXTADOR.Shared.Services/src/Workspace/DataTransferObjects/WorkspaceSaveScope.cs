namespace IXTADOR.Shared.Services.Workspace.DataTransferObjects
{
    /// <summary>
    /// Controls how workspaces will be saved to the database
    /// </summary>
    public enum WorkspaceSaveScope
    {
        /// <summary>
        /// Explicit values are fixed because saved or sent data may hold the numbers.
        /// </summary>
        AllSeries = 0,
        Sensor = 1,
        Report = 2
    }
}
