/*
 * Chooses percent or absolute categorization; Percent is the implicit zero value.
 */
namespace IXTADOR.Shared.Services.Report.Settings
{
    public enum CategorizationMode
    {
        Percent,
        Absolute
    }
}
