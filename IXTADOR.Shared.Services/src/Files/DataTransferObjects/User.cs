/*
 * Plain data holder for a user's id, user name, first and last names, email and entity id.
 */
using System;

namespace IXTADOR.Shared.Services.Files.DataTransferObjects
{
    public class User
    {
        public String _id { get; set; }
        public String Username { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String Email { get; set; }
        public String EntityId { get; set; }
    }
}
