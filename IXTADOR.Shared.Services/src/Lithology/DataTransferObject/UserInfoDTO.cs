/*
 * A user's ID, email, and first and last names, used as a core log owner.
 */
namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    public class UserInfoDTO
    {
        public string _id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
