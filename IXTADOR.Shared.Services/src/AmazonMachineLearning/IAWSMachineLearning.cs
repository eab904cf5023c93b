using System.Collections.Generic;

namespace IXTADOR.Shared.Services.AmazonMachineLearning
{
    /// <summary>
    /// Builds request payloads for a spectral machine-learning model and reads its predictions
    /// back. Wavelength and reflectance values come in as separate arrays that are expected to pair
    /// up.
    /// </summary>
    public interface IAWSMachineLearning
    {
        /// <summary>
        /// We need to return a dictionary object that will get converted to JSON by the caller to act as our payload.
        /// Also, we cannot normalize / scale the wavelength as we don't know the value related to the octave, 
        /// we need to simply display the value expected here, otherwise we will get an error from the Machine Learning API, 
        /// we will still need to normalize / scale the reflectance value
        /// </summary>
        Dictionary<string, string> ReturnPreparedModelDictionary(string SensorID, double[] Wavelength, double[] ReflectanceValues);

        /// <summary>
        /// Input and output are both label-to-score maps; Threshold is applied to the scores in the
        /// prediction result.
        /// </summary>
        Dictionary<string, float> InterpretPredictedResults(float Threshold, Dictionary<string, float> AmazonPredictionResult);

        /// <summary>
        /// We need to return a dictionary object that will get converted to JSON by the caller to act as our payload.
        /// Also, we cannot normalize / scale the wavelength as we don't know the value related to the octave, 
        /// we need to simply display the value expected here, otherwise we will get an error from the Machine Learning API, 
        /// we will still need to normalize / scale the reflectance value
        /// </summary>
        Dictionary<string, string> ReturnDescribedModelDictionary(double[] Wavelength, double[] ReflectanceValues, bool ApplyHull, string SensorID);
    }
}
