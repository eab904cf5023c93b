/*
 * Plain data holder for whoever raised a file group event: id, user name, personal names, email,
 * entity id and a natural-person flag.
 */
using System;

namespace IXTADOR.Shared.Services.Files.DataTransferObjects
{
    public class FileGroupEventSource
    {
        public String _id { get; set; }
        public String Username { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String Email { get; set; }
        public String EntityId { get; set; }
        public Boolean isNaturalPerson { get; set; }
    }
}
