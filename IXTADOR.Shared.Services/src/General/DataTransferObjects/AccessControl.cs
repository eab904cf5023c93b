namespace IXTADOR.Shared.Services.General.DataTransferObjects
{
    //This an object used commonly to describe permissions for users on other objects

    public class AccessControl
    {
        /// <summary>
        /// Holds what users other than the owner may do with the item, as a plain string.
        /// </summary>
        public string Everyone { get; set; }

        public UserInfo Owner { get; set; }
    }

    //This is an object used commonly to tell the client about a given user
    public class UserInfo
    {
        /// <summary>
        /// Property names are lower case, matching the field names the client is sent.
        /// </summary>
        public string _id { get; set; }
        public string username { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }

        public string entityId { get; set; }

    }
}
