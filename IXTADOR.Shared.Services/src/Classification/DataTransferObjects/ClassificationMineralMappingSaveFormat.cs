/*
 * Plain property bags shaped for the data store, with no behaviour of their own. The mapping and
 * mineral group types use lower-camel names. The group type copies ClassificationGroup's
 * upper-case names and types, except SOMLEVELNAME, which is a string here.
 */
namespace IXTADOR.Shared.Services.Classification.DataTransferObjects
{
    #region save format posted to the data store

    public class ClassificationMineralMappingSaveFormat
    {
        public string _id { get; set; }
        public MineralGroupMappingSaveFormat[] mineralGroup { get; set; }
        public object boxId { get; set; }
        public string boreholeId { get; set; }
        public string projectId { get; set; }
        public string clientId { get; set; }
        /// <summary>
        /// Holds the Sensor value cast to int by the converter.
        /// </summary>
        public int sensorId { get; set; }
        public string sensorTitle { get; set; }
        public bool classificationEdited { get; set; }
        public ClassificationGroupSaveFormat classificationGroup { get; set; }
    }

    public class ClassificationGroupSaveFormat
    {
        public int IMG_FILETYPEID { get; set; }
        public int LIB_FILETYPEID { get; set; }
        public int MINERALMAPFILETYPEID { get; set; }
        public int MINERALLEGENDFILETYPEID { get; set; }
        public int SOMJPGFILETYPEID { get; set; }
        public int CLASSREPORTFILETYPEID { get; set; }
        public int MINERALREPORTFILETYPEID { get; set; }
        public string GROUPTITLE { get; set; }
        public int DISPLAYRANK { get; set; }
        /// <summary>
        /// Filled from SomLevel's ToString, not from a SomLevel value.
        /// </summary>
        public string SOMLEVELNAME { get; set; }
    }

    public class MineralGroupMappingSaveFormat
    {
        public string title { get; set; }
        public int r { get; set; }
        public int g { get; set; }
        public int b { get; set; }
        public string description { get; set; }
        public string shortCode { get; set; }
        /// <summary>
        /// Copied from MineralClassMapping.ClassNumber.
        /// </summary>
        public int[] classNumber { get; set; }
    }

    #endregion
}
