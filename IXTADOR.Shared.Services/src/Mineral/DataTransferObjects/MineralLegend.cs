/*
 * One mineral legend entry for a project, borehole, box and sensor, holding a legend item and
 * several file type ids. The nullable file type properties are backed by plain ints: setting null
 * stores -1, and the getters never return null.
 */
namespace IXTADOR.Shared.Services.Mineral.DataTransferObjects
{
    public class MineralLegend
    {
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
        public string BoxId { get; set; }
        public Sensor SensorId { get; set; }
        public MineralLegendItem MineralLegendItem { get; set; }

        /// <summary>
        /// The layer file type id as text, so 12 gives "12".
        /// </summary>
        public string ProductId => LayerFileTypeId.ToString();

        public int LayerFileTypeId { get; set; }


        private int _reportFileType;
        public int? ReportFileTypeId
        {
            get => _reportFileType;
            // A null ReportFileTypeId reads back as -1, while a never-set one reads as 0.
            set => _reportFileType = value ?? -1;
        }

        public int _somFileTypeId;
        public int? SomFileTypeId
        {
            get { return _somFileTypeId; }
            set { _somFileTypeId = value ?? -1; }
        }

        public int _libraryFileTypeId;
        public int? LibraryFileTypeId
        {
            get { return _libraryFileTypeId; }
            set { _libraryFileTypeId = value ?? -1; }
        }

        public int _somJPGFileTypeId;
        public int? SomJPGFileTypeId
        {
            get { return _somJPGFileTypeId; }
            set { _somJPGFileTypeId = value ?? -1; }
        }

        public string SensorTitle { get; set; }
    }
}
