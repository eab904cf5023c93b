/*
 * Two access levels, numbered by position: VIEW is 0 and EDIT is 1.
 */
namespace IXTADOR.Shared.Services.General.Security
{
    public enum Permission
    {
        VIEW,
        EDIT
    }
}
