/*
 * Plain data holder for a global library: its name, description, sensor, and a file type id kept
 * as a string.
 */
namespace IXTADOR.Shared.Services.Mineral.DataTransferObjects
{
    public class GlobalLibrary
    {
        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public Sensor Sensor
        {
            get;
            set;
        }

        public string FileTypeId
        {
            get;
            set;
        }
    }
}
