using IXTADOR.Shared.Services.Quality;
using Mitatix.App.Common.Redux;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance
{
    /// <summary>
    /// A state that relates to the fetching, and updating of quality assurance and
    /// quality control information.
    /// 
    /// Quality assurance and quality control metadata is stored as follows:
    /// 
    /// Project -> Borehole -> Box -> Sensor Quality Assurance Control
    /// </summary>
    public class QualityAssuranceState
    {
        /// <summary>
        /// Gets the project based quality assurance and quality control metadata that has been fetched from the server.
        /// </summary>
        /// <remarks>
        /// This dictionary holds a bunch of summary entries and sensor based information.
        /// </remarks>
        public Dictionary<string, UpdateObject<Dictionary<string, UpdateObject<Dictionary<string, BoxQAQCMetaDataDto>>>>> QAQCMetaData { get; private set; } = new Dictionary<string, UpdateObject<Dictionary<string, UpdateObject<Dictionary<string, BoxQAQCMetaDataDto>>>>>();

        /// <summary>
        /// Gets information on quality assurance and quality falls through to the GetSensorQAQCMetaData. 
        /// This gets its data from <see cref="BoxQAQCMetaDataDto"/>
        /// </summary>
        public QualityAssuranceFetchState Fetch { get; private set; } = new QualityAssuranceFetchState();

        /// <summary>
        /// Gets information on quality assurance and quality control metadata.
        /// </summary>
        public OverrideQualityAssuranceState Override { get; private set; } = new OverrideQualityAssuranceState();

        /// <summary>
        /// Gets the values that have been staged for override for a given borehole, used by the 
        /// tray mask.
        /// </summary>
        public TrayMaskQaqcOverrideState TrayMaskOverride { get; private set; } = new TrayMaskQaqcOverrideState();


        /// <summary>
        /// Reducer method to update the current state.
        /// </summary>
        /// <param name="state">The state to be updated.</param>
        /// <param name="message">A message to update the state accordingly.</param>
        /// <returns>The updated quality assurance state.</returns>
        public static QualityAssuranceState Reduce(QualityAssuranceState state, Message message)
        {
            // The reducers run in a fixed order on the same instance. A message that more than one
            // reducer handles is applied fetch first, then override, then tray mask.
            QualityAssuranceFetchState.Reduce(state, message);

            OverrideQualityAssuranceState.Reduce(state, message);

            TrayMaskQaqcOverrideState.Reduce(state, message);

            return state;
        }

        
    }
}
