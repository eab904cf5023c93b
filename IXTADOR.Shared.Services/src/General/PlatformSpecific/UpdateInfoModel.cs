/*
 * Carries release-notes text for an update; the constructor sets nothing.
 */
namespace IXTADOR.Shared.Services.General.PlatformSpecific
{
    public class UpdateInfoModel
    {
        public UpdateInfoModel()
        {
        }

        public string ReleaseNotes { get; set; }
    }
}
