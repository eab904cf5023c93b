namespace IXTADOR.Shared.Services.Authentication
{
    /// <summary>
    /// Outcome of a sign-in or password change: success, else the reason given.
    /// </summary>
    public class AuthenticationResult
    {
        public AuthenticationResult(bool isSuccess, string errorMessage)
        {
            IsSuccess = isSuccess;
            ErrorMessage = errorMessage;
        }

        public bool IsSuccess { get; }

        public string ErrorMessage { get; }
    }
}
