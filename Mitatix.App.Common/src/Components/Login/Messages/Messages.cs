/*
 * Defines the Redux messages for sign-in and sign-out; each passes a type string to the Message
 * base and exposes the same string as its Type constant.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Login.Messages
{
    public class RequestToSignOut : Message
    {
        public const string Type = "RequestToSignOut";

        public RequestToSignOut()
            : base("RequestToSignOut")
        {
        }
    }

    /// <summary>
    /// Built by LoginViewModel's default success action, with the user flags read from the
    /// authentication context.
    /// </summary>
    public class UserSignedIn : Message
    {
        public const string Type = "UserSignedIn";

        public string Username { get; }
        public bool PublicUser { get; }
        public bool IsTCUser { get; }
        public bool IsPreviewUser { get; }

        public UserSignedIn(string username, bool publicUser, bool isTCUser, bool isPreviewUser)
            : base("UserSignedIn")
        {
            IsPreviewUser = isPreviewUser;
            IsTCUser = isTCUser;
            Username = username;
            PublicUser = publicUser;            
        }
    }

    /// <summary>
    /// Its type string is "UserSignOut", not the class name; it also implements IPersistenceClear.
    /// </summary>
    public class UserSignedOut : Message, IPersistenceClear
    {
        public const string Type = "UserSignOut";
        public UserSignedOut()
            : base("UserSignOut")
        {
        }
    }
}
