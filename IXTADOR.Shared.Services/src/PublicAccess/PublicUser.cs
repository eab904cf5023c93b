/*
 * Defines a fixed set of public login profiles, each with a display name, description, username,
 * password and launch argument. The static constructor builds both instances once. It then gathers
 * them into AllPublicUsers, in the order IXTADOR then SOLMEVIO.
 */
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.PublicAccess
{
    public class PublicUser
    {
        #region Constructor Statics

        public static readonly PublicUser IXTADOR;
        public static readonly PublicUser SOLMEVIO;
        /// <summary>
        /// Holds the same two references as the single-instance fields, not copies of them.
        /// </summary>
        public static readonly List<PublicUser> AllPublicUsers;

        #endregion

        #region Index Properties

        /// <summary>
        /// The setters are private, so each profile's values are fixed once the static
        /// constructor's object initializers have run.
        /// </summary>
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Username { get; private set; }
        public string Password { get; private set; }
        public string LaunchArgument { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// This runs once, before the type is first used. The two instances must be assigned before
        /// the list is built, or the list would hold nulls.
        /// </summary>
        static PublicUser()
        {
            IXTADOR = new PublicUser
            {
                Name = "Western Rock Agency (WRA)",
                Description = "Hyperspectral Drill Core Archive.",
                Username = "wra.public@corearchive.example",
                Password = "<PUBLIC_PASSWORD_1>",
                LaunchArgument = "IXTADOR"
            };
            SOLMEVIO = new PublicUser
            {
                Name = "Nordic Rock Bureau (NRB)",
                Description = "Regional public drill core archive.",
                Username = "nrb.public@corearchive.example",
                Password = "<PUBLIC_PASSWORD_2>",
                LaunchArgument = "SOLMEVIO"
            };

            AllPublicUsers = new List<PublicUser>
            {
                IXTADOR,
                SOLMEVIO
            };
        }

        #endregion
    }
}
