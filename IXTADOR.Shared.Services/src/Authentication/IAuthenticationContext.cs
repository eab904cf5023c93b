/*
 * Contract for sign-in state: authenticating with a username and password, the forgot-password
 * flow, role and user-type checks, sign-out and expiry, and a separate set of proxy credentials
 * with its own authorization header.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Authentication
{
    public interface IAuthenticationContext
    {
        Task<AuthenticationResult> Authenticate(string username, string password, bool rememberMe = false);

        bool CanSignOut();

        string CurrentUsername { get; }

        /// <summary>
        /// Settable, unlike CurrentUsername, so a proxy error message can be stored here and read
        /// back later.
        /// </summary>
        string CurrentProxyAuthenticationError { get; set; }

        bool SignedInForOfflineUsage { get; }

        // methods concerning forgot password functionality
        Task ForgotPassword(string email);

        /// <summary>
        /// Takes the email and a one-time code and returns a string; SubmitNewPassword then takes a
        /// token string with the new password entered twice.
        /// </summary>
        Task<string> ConfirmOTP(string email, string otp);

        Task<AuthenticationResult> SubmitNewPassword(string token, string username, string newPassword, string confirmNewPassword);

        Task<HttpHeader> GetAuthorizationHeader();

        Task<bool> IsSignedIn();

        bool UserHasRole(string roleNameToCheck);

        List<string> FeatureUserRoles();

        bool IsTCUser();

        bool IsPreviewUser();

        Task SignOut();

        /// <summary>
        /// Nullable, so callers must handle a missing expiry date.
        /// </summary>
        DateTime? ExpireDate();

        Task<HttpHeader> GetProxyAuthorizationHeader();

        bool HasPoxyAuthentiation { get; }

        void SetProxyAuth(string username, string password);

        void RequestProxyAuthentication();
    }
}
