using System.Collections.Generic;
using System.IO;

namespace IXTADOR.Shared.Services.SpectralOperations
{
    /// <summary>
    /// Will be used to make all of the magic happen
    /// </summary>
    public interface ISpectralOperation
    {
        /// <summary>
        /// Will return a class from the point on the image
        /// </summary>
        /// <param name="x">the x-value on the image</param>
        /// <param name="y">the Y-value on the image</param>
        int ReturnClassFromPoint(int x, int y, Stream SOMfileStream, ENVIHeaderInformation HeaderInformation);

        /// <summary>
        /// Will return a class from a point on the image
        /// </summary>
        int ReturnClassFromPoint(int x, int y, Stream SOMfileStream, Stream HDRFileStream);

        /// <summary>
        /// Process the header info of an image
        /// </summary>
        ENVIHeaderInformation ProcessHeaderStream(Stream HDRFileStream);

        /// <summary>
        /// Returns all of the SLBFile classes
        /// </summary>
        List<ClassMeanLibrary> ReturnAllClassesInSpectralLibrary(Stream SLBFileStream, ENVIHeaderInformation HeaderInformation);

        /// <summary>
        /// Returns a single class in an SLBFile
        /// </summary>
        ClassMeanLibrary ReturnSingleClassInSpectralLibrary(Stream SLBFileStreamStream, ENVIHeaderInformation Header, int ClassNumber);

        /// <summary>
        /// Returns all of the SLBFile classes
        /// </summary>
        List<ClassMeanLibrary> ReturnAllClassesInSpectralLibrary(Stream SLBFileStream, Stream HDRFileStream);

        /// <summary>
        /// Returns a single class in an SLBFile
        /// </summary>
        ClassMeanLibrary ReturnSingleClassInSpectralLibrary(Stream SLBFileStreamStream, Stream HDRFileStream, int ClassNumber);

        /// <summary>
        /// Reads the whole SOM data as a matrix of class numbers, using the parsed header to
        /// interpret it.
        /// </summary>
        int[][] ReturnClassMatrix(Stream somData, ENVIHeaderInformation somHeader);
    }
}
