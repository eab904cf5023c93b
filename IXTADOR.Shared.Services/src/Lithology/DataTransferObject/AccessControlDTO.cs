/*
 * Access control data: an Everyone setting plus the owner's user details.
 */
namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    public class AccessControlDTO
    {
        public string Everyone { get; set; }
        public UserInfoDTO Owner { get; set; }
    }
}
