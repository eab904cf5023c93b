/*
 * Decides whether a user may see an access-controlled item. It returns the item when access is
 * allowed and null when it is not.
 */
using IXTADOR.Shared.Services.General.DataTransferObjects;

namespace IXTADOR.Shared.Services.General.Security
{
    public class AccessControl
    {
        public UserInfo Owner { get; set; }

        public Permission? Everyone { get; set; }

        /// <summary>
        /// Checks run in order: a null user or item gives null; no AccessControl gives the item; a
        /// matching owner _id gives the item; Everyone set to VIEW gives the item. Anything else,
        /// including Everyone unset, gives null.
        /// </summary>
        public static T ApplyAccessControl<T>(UserInfo user, T item)
            where T : AccessControlledItem
        {
            if(user == null || item == null)
            {
                return null;
            }

            if (item.AccessControl == null)
            {
                return item;
            }

            var userId = user._id;

            if (item.AccessControl.Owner._id == userId)
            {
                return item;
            }

            if (item.AccessControl.Everyone != null)
            {
                if (item.AccessControl.Everyone == Permission.VIEW)
                {
                    return item;
                }
            }
            
            return null;
        }
    }
}
