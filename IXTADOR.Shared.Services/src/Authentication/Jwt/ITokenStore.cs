/*
 * Keeps the current JwtToken together with a settable flag that says whether it is persisted.
 */
namespace IXTADOR.Shared.Services.Authentication.Jwt
{
    public interface ITokenStore
    {
        JwtToken Token { get; set; }

        bool PersistToken { get; set; }
    }
}
