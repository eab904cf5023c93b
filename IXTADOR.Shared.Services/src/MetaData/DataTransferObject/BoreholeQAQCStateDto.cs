/*
 * Holds the camel-case wire shape of a borehole's QA/QC state. Depthpoints and Depthsegmentediting
 * have identical members but are separate nested types. A History entry carries only a date and a
 * user, so completion flags and ids are not part of the history on the wire.
 */
namespace IXTADOR.Shared.Services.MetaData.DataTransferObject
{
    public class BoreholeQAQCStateDto
    {
        public string _id { get; set; }

        /// <summary>
        /// The elements have no fixed type; ToModel keeps only those that are LithologyQAQCState
        /// instances.
        /// </summary>
        public object[] coreLogging { get; set; }

        public Depthpoints depthPoints { get; set; }

        public Depthsegmentediting depthsegmentediting { get; set; }

        public string projectId { get; set; }

        public ClassificationQAQCState[] spectralClassification { get; set; }

        public class Depthpoints
        {
            public bool completed { get; set; }

            public long dateModified { get; set; }

            public History[] history { get; set; }
        }

        public class Depthsegmentediting
        {
            public bool completed { get; set; }

            public long dateModified { get; set; }

            public History[] history { get; set; }
        }

        public class History
        {
            public long dateModified { get; set; }

            public User user { get; set; }
        }

        public class User
        {
            public string _id { get; set; }

            public string username { get; set; }

            /// <summary>
            /// firstName and lastName differ in case from StateUser's firstname and lastname, so
            /// the mappers copy each field by hand.
            /// </summary>
            public string firstName { get; set; }

            public string lastName { get; set; }

            public string email { get; set; }
        }
    }
}
