/*
 * Base for items filtered by AccessControl.ApplyAccessControl. A null AccessControl lets any
 * non-null user see the item.
 */
namespace IXTADOR.Shared.Services.General.Security
{
    public abstract class AccessControlledItem
    {
        public AccessControl AccessControl { get; set; }

        public string Status { get; set; }
    }
}
