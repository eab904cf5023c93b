/*
 * Parses ENVI header text into an ENVIHeaderInformation. Its dimensions, data type, interleave and
 * header offset are then used to locate and decode values in binary image and spectral library
 * streams. Single values, whole library spectra and a full class matrix are read by seeking from
 * the start of the stream, so the stream must support seeking. Overloads that take a header stream
 * parse it on every call, so repeated reads should pass an already parsed header. Progress and
 * failures are reported as text through ProcessingProgress, and read errors return -1 or null
 * instead of throwing.
 */
using System;
using System.Collections.Generic; 
using System.Globalization;
using System.IO;
using System.Linq;

namespace IXTADOR.Shared.Services.SpectralOperations
{
    public class SpectralOperation : ISpectralOperation
    {
        /// <summary>
        /// Subscribers receive a plain text message naming the data type found or the error that
        /// stopped a read.
        /// </summary>
        public delegate void ProcessingEventHandler(object sender, string ValueToReturn);

        /// <summary>
        /// Raised on every single value read, so reading a whole spectrum raises it once per
        /// wavelength.
        /// </summary>
        public event ProcessingEventHandler ProcessingProgress;

        public ENVIHeaderInformation ProcessHeaderStream(Stream HDRFileStream)
        {
            // The three lists start empty, so callers get empty lists rather than null when the
            // header lacks those keys.
            ENVIHeaderInformation theValue = new ENVIHeaderInformation();
            theValue.spectranames = new List<string>();
            theValue.wavelengths = new List<double>();
            theValue.bandnames = new List<string>();


            string spectraNamesString = null;
            string wavelengthString = null;
            string bandNamesString = null;

            bool wavelengthContinue = false;
            bool spectraNamesContinue = false;
            bool bandNamesContinue = false;

            // These start empty so that appends from continuation lines and the emptiness checks
            // after the loop work.
            wavelengthString = "";
            spectraNamesString = "";
            bandNamesString = "";

            // The whole header is read at once. Disposing the reader also closes HDRFileStream, so
            // the caller cannot reuse that stream afterwards.
            StreamReader STR = new StreamReader(HDRFileStream);
            string hdrFileStreamContent = null;
            hdrFileStreamContent = STR.ReadToEnd();
            STR.Dispose();
            // Lines are split on CRLF or bare LF.
            foreach (string line in hdrFileStreamContent.Split(new[] {"\r\n", "\n"}, StringSplitOptions.None))
            {
                // keys[0] holds the key and keys[1] the value. Text after a second '=' is dropped,
                // and a continuation line without '=' lands whole in keys[0].
                string[] keys = line.Split('=');
                if (wavelengthContinue == true)
                {
                    wavelengthString = wavelengthString + keys[0].Trim();
                    if (wavelengthString.IndexOf("}") != -1)
                    {
                        wavelengthContinue = false;
                    }

                    wavelengthString = wavelengthString.Replace("}", "");
                }
                
                if (spectraNamesContinue == true)
                {
                    spectraNamesString = spectraNamesString + keys[0].Trim();
                    if (spectraNamesString.IndexOf("}") != -1)
                    {
                        spectraNamesContinue = false;
                    }
                    spectraNamesString = spectraNamesString.Replace("}", "");
                }

                if (bandNamesContinue == true)
                {
                    bandNamesString = bandNamesString + keys[0].Trim();
                    if (bandNamesString.IndexOf("}") != -1)
                    {
                        bandNamesContinue = false;
                    }
                    bandNamesString = bandNamesString.Replace("}", "");
                }

                // Keys are matched after trimming and lowercasing, so Samples and samples both
                // match; unknown keys are ignored.
                switch (keys[0].Trim().ToLower())
                {
                    case "samples":
                        // A blank value counts as 0. Text that is not an integer makes
                        // Convert.ToInt32 throw, and the exception leaves the method.
                        if (string.IsNullOrWhiteSpace(keys[1]))
                        {
                            keys[1] = "0";
                        }
                        theValue.samples = Convert.ToInt32(keys[1].Trim(), CultureInfo.InvariantCulture);
                        break;
                    case "lines":
                        if (string.IsNullOrWhiteSpace(keys[1]))
                        {
                            keys[1] = "0";
                        }
                        theValue.lines = Convert.ToInt32(keys[1].Trim(), CultureInfo.InvariantCulture);
                        break;
                    case "bands":
                        if (string.IsNullOrWhiteSpace(keys[1]))
                        {
                            keys[1] = "0";
                        }
                        theValue.bands = Convert.ToInt32(keys[1].Trim(), CultureInfo.InvariantCulture);
                        break;
                    case "header offset":
                        if (string.IsNullOrWhiteSpace(keys[1]))
                        {
                            keys[1] = "0";
                        }
                        theValue.offset = Convert.ToInt32(keys[1].Trim(), CultureInfo.InvariantCulture);
                        break;
                    // File type and interleave are stored lowercased.
                    case "file type":
                        theValue.filetype = keys[1].Trim().ToLower();
                        break;
                    case "data type":
                        if (string.IsNullOrWhiteSpace(keys[1]))
                        {
                            keys[1] = "0";
                        }
                        theValue.datatype = Convert.ToInt32(keys[1].Trim(), CultureInfo.InvariantCulture);
                        break;
                    case "x start":
                        if (string.IsNullOrWhiteSpace(keys[1]))
                        {
                            keys[1] = "0";
                        }
                        theValue.xstart = Convert.ToDouble(keys[1].Trim(), CultureInfo.InvariantCulture);
                        break;
                    case "y start":
                        if (string.IsNullOrWhiteSpace(keys[1]))
                        {
                            keys[1] = "0";
                        }
                        theValue.ystart = Convert.ToDouble(keys[1].Trim(), CultureInfo.InvariantCulture);
                        break;
                    case "interleave":
                        theValue.interleave = keys[1].Trim().ToLower();
                        break;
                    case "spectra names":
                        // A new spectra names key replaces any earlier text. If the closing brace
                        // is on the same line, the list ends here; otherwise the following lines
                        // are appended.
                        spectraNamesString = keys[1].Trim().Replace("{", "");
                        if (spectraNamesString.IndexOf("}", StringComparison.Ordinal) < 0)
                        {
                            spectraNamesContinue = true;
                        }
                        spectraNamesString = spectraNamesString.Replace("}", "");
                        break;
                    case "band names":
                        bandNamesString = keys[1].Trim().Replace("{", "");
                        if (bandNamesString.IndexOf("}", StringComparison.Ordinal) < 0)
                        {
                            bandNamesContinue = true;
                        }

                        break;
                    case "wavelength":
                        // Unlike the other lists, wavelength appends instead of replacing.
                        wavelengthString = wavelengthString + keys[1].Trim().Replace("{", "");
                        if (wavelengthString.IndexOf("}", StringComparison.Ordinal) < 0)
                        {
                            wavelengthContinue = true;
                        }
                        wavelengthString = wavelengthString.Replace("}", "");
                        break;
                }
            }

            if (!string.IsNullOrEmpty(spectraNamesString))
            {
                // A comma after the first character splits the list, and each item is trimmed.
                // Class A, Class B gives two names, while Class A alone gives one entry.
                if (spectraNamesString.IndexOf(",") > 0)
                {
                    foreach (string slist in spectraNamesString.Split(','))
                    {
                        theValue.spectranames.Add(slist.Trim());
                    }
                }
                else
                {
                    theValue.spectranames.Add(spectraNamesString.Trim());
                }
            }

            if (!string.IsNullOrEmpty(wavelengthString))
            {
                if (wavelengthString.IndexOf(",") > 0)
                {
                    foreach (string slist in wavelengthString.Split(','))
                    {
                        theValue.wavelengths.Add(Convert.ToDouble(slist.Trim(), CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    theValue.wavelengths.Add(Convert.ToDouble(wavelengthString.Trim(), CultureInfo.InvariantCulture));
                }
            }

            if (!string.IsNullOrEmpty(bandNamesString))
            {
                if (bandNamesString.IndexOf(",") > 0)
                {
                    foreach (string blist in bandNamesString.Split(','))
                    {
                        theValue.bandnames.Add(blist.Trim());
                    }
                }
                else
                {
                    theValue.bandnames.Add(bandNamesString.Trim());
                }
            }

            return theValue;
        }

        public int ReturnClassFromPoint(int x, int y, Stream SOMfileStream, Stream HDRFileStream)
        {
            // Parses the header stream on each call and hands the result to the overload below.
            ENVIHeaderInformation theHeaderInformation = ProcessHeaderStream(HDRFileStream);
            return ReturnClassFromPoint(x, y, SOMfileStream, theHeaderInformation);
        }

        public int ReturnClassFromPoint(int x, int y, Stream SOMfileStream, ENVIHeaderInformation HeaderInformation)
        {
            // Reads band 1 at the 1-based sample x and line y and truncates the value to int. A
            // null header gives 0 and a failed read gives -1.
            return (int) ReturnSpectralPointValue(SOMfileStream, HeaderInformation, x, y, 1);
        }

        public List<ClassMeanLibrary> ReturnAllClassesInSpectralLibrary(Stream SLBFileStream, Stream HDRFileStream)
        {
            ENVIHeaderInformation theHeaderInformation = ProcessHeaderStream(HDRFileStream);
            return ReturnAllClassesInSpectralLibrary(SLBFileStream, theHeaderInformation);
        }

        public List<ClassMeanLibrary> ReturnAllClassesInSpectralLibrary(Stream SLBFileStream,
            ENVIHeaderInformation HeaderInformation)
        {
            List<ClassMeanLibrary> theResult = new List<ClassMeanLibrary>();
            // Each header line is one library class, numbered from 1, so a header with 12 lines
            // yields 12 entries in that order.
            for (int lineNumber = 1; lineNumber <= HeaderInformation.lines; lineNumber++)
            {
                ClassMeanLibrary classMeanLibrary =
                    ReturnSingleClassInSpectralLibrary(SLBFileStream, HeaderInformation,
                        lineNumber);
                theResult.Add(classMeanLibrary);
            }

            return theResult;
        }

        public ClassMeanLibrary ReturnSingleClassInSpectralLibrary(Stream SLBFileStreamStream, Stream HDRFileStream,
            int ClassNumber) 
        {
            // Parses the header on every call; ReturnAllClassesInSpectralLibrary passes an already
            // parsed header so that each class does not reparse it.
            ENVIHeaderInformation theHeaderInformation = ProcessHeaderStream(HDRFileStream);
            return ReturnSingleClassInSpectralLibrary(SLBFileStreamStream, theHeaderInformation, ClassNumber);
        }

        public ClassMeanLibrary ReturnSingleClassInSpectralLibrary(Stream SLBFileStreamStream,
            ENVIHeaderInformation Header, int ClassNumber)
        {
            List<double> values = new List<double>();
            // Each spectral channel is read as a sample along the class's line in band 1. With 3
            // wavelengths and class 2, the reads are (1,2), (2,2) and (3,2).
            for (int i = 1; i <= Header.wavelengths.Count(); i++)
            {
                values.Add(ReturnSpectralPointValue(SLBFileStreamStream, Header, i, ClassNumber, 1));
            }

            // Values and wavelengths are paired by position, so both arrays have the same length.
            HyperspectralData HyperSpectralData = new HyperspectralData(values.ToArray(), Header.wavelengths.ToArray());
            string className = "";
            // A name list is used only when it has exactly one entry per line; with 5 lines and 5
            // spectra names, class 2 takes spectranames[1]. Band names are tried next, then a
            // generated name such as Class 7.
            if (Header.spectranames.Count != 0 && Header.spectranames.Count == Header.lines)
            {
                className = Header.spectranames[ClassNumber - 1];
            }
            else if (Header.bandnames.Count != 0 && Header.bandnames.Count == Header.lines)
            {
                className = Header.bandnames[ClassNumber - 1];
            }
            else
            {
                className = "Class " + ClassNumber;
            }

            return new ClassMeanLibrary(HyperSpectralData, className);
        }

        /// <summary>
        /// Sample, line and band are 1-based. The byte position comes from the interleave layout
        /// and is offset by the header size; the bytes there are read from the stream and decoded
        /// by data type.
        /// </summary>
        private double ReturnSpectralPointValue(Stream SLBFileStreamStream, ENVIHeaderInformation Header, int X_CurrentSample,
            int Y_CurrentLine, int CurrentBand)
        {
            if (Header == null)
            {
                return 0;
            }

            byte[] theBytes = null;
            double theResultValue = 0;
            int theDataType = Header.datatype;
            try
            {
                // theMult is the byte size of one value. An unlisted data type reads 2 bytes and
                // yields 0, because the decoding switch below has no case for it.
                int theMult = 2;
                switch (theDataType)
                {
                    case 1:
                        theMult = 1;
                        ProcessingProgress?.Invoke(this, "Byte datatype discovered");
                        break;
                    case 2:
                        theMult = 2;
                        ProcessingProgress?.Invoke(this, "16 Bit Integer datatype discovered");
                        break;
                    case 4:
                        theMult = 4;
                        ProcessingProgress?.Invoke(this, "Floating/Single point datatype discovered");
                        break;
                    case 5:
                        theMult = 8;
                        ProcessingProgress?.Invoke(this, "Double precision floating point datatype discovered");
                        break;
                    case 12:
                        theMult = 2;
                        ProcessingProgress?.Invoke(this, "Unsigned 16bit Integer datatype discovered");
                        break;
                    case 14:
                        theMult = 8;
                        ProcessingProgress?.Invoke(this, "64 Bit Integer datatype discovered");
                        break;
                    case 15:
                        theMult = 8;
                        ProcessingProgress?.Invoke(this, "64 Bit Unsigned Integer datatype discovered");
                        break;
                    default:
                        theMult = 2;
                        ProcessingProgress?.Invoke(this, "Unhandled datatype - " + theDataType);
                        break;
                }

                long thePosition = 0;
                // A null interleave throws here, and the catch returns -1. An unlisted interleave
                // leaves the position at 0, the first value after the header.
                switch (Header.interleave.ToLower())
                {
                    // Band planes follow one another. With 100 samples, 50 lines, 2 bytes, x 3, y
                    // 2 and band 1, the position is (100 + 2) * 2 = 204.
                    case "bsq":
                        thePosition = (((Y_CurrentLine - 1) * Header.samples) + (X_CurrentSample - 1) +
                                       ((CurrentBand - 1) * (Header.samples) *
                                        Header.lines)) * theMult;
                        break;
                    case "bil":
                        thePosition = (((X_CurrentSample - 1) + ((CurrentBand - 1) * Header.lines) +
                                        ((Y_CurrentLine - 1) * (Header.bands) *
                                         Header.samples))) * theMult;
                        break;
                    // Each pixel's band values are stored together. With 4 bands, 100 samples, 2
                    // bytes, x 3, y 2 and band 1, the position is (0 + 8 + 400) * 2 = 816.
                    case "bip":
                        thePosition = ((CurrentBand - 1)
                                       + ((X_CurrentSample - 1) * (Header.bands))
                                       + ((Y_CurrentLine - 1) *
                                          (Header.samples) *
                                          (Header.bands)))
                                      * theMult;

                        break;
                }

                // Seeking is from the start, so earlier reads on the same stream do not affect the
                // position.
                SLBFileStreamStream.Seek(thePosition + Header.offset, SeekOrigin.Begin);
                theBytes = new byte[theMult];
                SLBFileStreamStream.Read(theBytes, 0, theMult);

                // BitConverter decodes in the machine's byte order, and the header parser reads no
                // byte order key.
                switch (theDataType)
                {
                    case 1:
                        // A byte value is unsigned, from 0 to 255.
                        theResultValue = theBytes[0];
                        break;
                    case 2:
                        theResultValue = BitConverter.ToInt16(theBytes, 0);
                        break;
                    case 4:
                        theResultValue = BitConverter.ToSingle(theBytes, 0);
                        break;
                    case 5:
                        theResultValue = BitConverter.ToDouble(theBytes, 0);
                        break;
                    case 12:
                        theResultValue = BitConverter.ToUInt16(theBytes, 0);
                        break;
                    case 14:
                        theResultValue = BitConverter.ToInt64(theBytes, 0);
                        break;
                    case 15:
                        theResultValue = BitConverter.ToUInt64(theBytes, 0);
                        break;
                }

                return theResultValue;
            }
            catch (Exception e)
            {
                // Any failure, such as a stream that cannot seek, is reported through the event
                // and returned as -1.
                ProcessingProgress?.Invoke(this, "Failed to read values - " + e.Message);
                return -1;
            }
        }

        public int[][] ReturnClassMatrix(Stream somData, ENVIHeaderInformation somHeader)
        {
            // Returns band 1 as a [line][sample] matrix of integers, or null when the header is
            // null or the read fails.
            return ReturnSpectralArrayValue(somData, somHeader);
        }

        /// <summary>
        /// Reads the whole needed span with one Read and decodes each pixel from memory, instead of
        /// seeking once per pixel as ReturnSpectralPointValue does.
        /// </summary>
        private int[][] ReturnSpectralArrayValue(Stream SLBFileStreamStream, ENVIHeaderInformation Header)
        {
            if (Header == null)
            {
                return null;
            }

            int theDataType = Header.datatype;

            try
            {
                int theMult = 2;
                switch (theDataType)
                {
                    case 1:
                        theMult = 1;
                        ProcessingProgress?.Invoke(this, "Byte datatype discovered");
                        break;
                    case 2:
                        theMult = 2;
                        ProcessingProgress?.Invoke(this, "16 Bit Integer datatype discovered");
                        break;
                    case 4:
                        theMult = 4;
                        ProcessingProgress?.Invoke(this, "Floating/Single point datatype discovered");
                        break;
                    case 5:
                        theMult = 8;
                        ProcessingProgress?.Invoke(this, "Double precision floating point datatype discovered");
                        break;
                    case 12:
                        theMult = 2;
                        ProcessingProgress?.Invoke(this, "Unsigned 16bit Integer datatype discovered");
                        break;
                    case 14:
                        theMult = 8;
                        ProcessingProgress?.Invoke(this, "64 Bit Integer datatype discovered");
                        break;
                    case 15:
                        theMult = 8;
                        ProcessingProgress?.Invoke(this, "64 Bit Unsigned Integer datatype discovered");
                        break;
                    default:
                        theMult = 2;
                        ProcessingProgress?.Invoke(this, "Unhandled datatype - " + theDataType);
                        break;
                }

                // Pixel (0, 0) of band 1 is byte 0 for every interleave, so readOffset is 0. For
                // BIL and BIP, the span also takes in the other bands' values.
                int readOffset = GetArrayIndex(Header, 0, 0, theMult);
                // readLength covers from pixel (0,0) up to (0, lines), the start of the row after
                // the last. For BSQ with 100x50 and 2 bytes this is 10000.
                int readLength = GetArrayIndex(Header, 0, Header.lines, theMult) - readOffset;

                // The size check is done in long, so header offset plus span cannot overflow int.
                // Overflow while computing indexes throws from the checked blocks and ends in the
                // catch, which returns null.
                if (Header.samples < 0 || Header.lines < 0 || Header.bands < 0 || readOffset < 0 || readLength < 0 ||
                    (long) Header.offset + readOffset + readLength > SLBFileStreamStream.Length)
                {
                    ProcessingProgress?.Invoke(this, "Failed to read values - header dimensions do not match the data");
                    return null;
                }

                // Header.offset skips the header bytes at the start of the data.
                SLBFileStreamStream.Seek(Header.offset + readOffset, SeekOrigin.Begin);
                byte[] fileContents = new byte[readLength];
                SLBFileStreamStream.Read(fileContents, 0, readLength);

                // Rows are lines and columns are samples, both 0-based, and each value is
                // truncated to int.
                int[][] classMatrix = new int[Header.lines][];
                for (int lineCounter = 0; lineCounter < Header.lines; lineCounter++)
                {
                    classMatrix[lineCounter] = new int[Header.samples];
                    for (int sampleCounter = 0; sampleCounter < Header.samples; sampleCounter++)
                    {
                        // Indexes into the buffer read above, which starts at the first pixel, so
                        // no header offset is added.
                        int pixelPosition = GetArrayIndex(Header, sampleCounter, lineCounter, theMult);
                        byte[] theBytes = new byte[theMult];
                        Array.Copy(fileContents, pixelPosition, theBytes, 0, theMult);
                        double rtnVal = BufferToType(theBytes, theDataType);
                        classMatrix[lineCounter][sampleCounter] = (int) rtnVal;
                    }
                }

                return classMatrix;
            }
            catch (Exception e)
            {
                ProcessingProgress?.Invoke(this, "Failed to read values - " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the 0-based byte offset of band 1 at sample x and line y. With BIP, 4 bands, 100
        /// samples, 2 bytes, x 3 and y 2, this is (12 + 800) * 2 = 1624. An unlisted interleave
        /// gives 0.
        /// </summary>
        private int GetArrayIndex(ENVIHeaderInformation Header, int x, int y, int mult)
        {
            int rtnValue = 0;

            switch (Header.interleave.ToLower())
            {
                case "bsq":
                    rtnValue = checked((y * Header.samples + x) * mult);
                    break;
                case "bil":
                    rtnValue = checked((x + y * Header.bands * Header.samples) * mult);
                    break;
                case "bip":
                    rtnValue = checked((x * (Header.bands) + y * Header.samples * (Header.bands)) * mult);
                    break;
            }
            return rtnValue;
        }

        /// <summary>
        /// Decodes the same data types as ReturnSpectralPointValue, and an unlisted type gives 0.
        /// 64-bit integers above 2^53 lose precision when stored as double.
        /// </summary>
        private double BufferToType(byte[] buffer, int datatype)
        {
            double rtnValue = 0;
            switch (datatype)
            {
                case 1:
                    rtnValue = buffer[0];
                    break;
                case 2:
                    rtnValue = BitConverter.ToInt16(buffer, 0);
                    break;
                case 4:
                    rtnValue = BitConverter.ToSingle(buffer, 0);
                    break;
                case 5:
                    rtnValue = BitConverter.ToDouble(buffer, 0);
                    break;
                case 12:
                    rtnValue = BitConverter.ToUInt16(buffer, 0);
                    break;
                case 14:
                    rtnValue = BitConverter.ToInt64(buffer, 0);
                    break;
                case 15:
                    rtnValue = BitConverter.ToUInt64(buffer, 0);
                    break;
            }

            return rtnValue;
        }
    }
}
