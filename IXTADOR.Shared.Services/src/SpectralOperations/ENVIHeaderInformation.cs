using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.SpectralOperations
{
    /// <summary>
    /// Captures key data pieces of information within ENVI Header Files.
    /// </summary>
    public class ENVIHeaderInformation
    {
        /// <summary>
        /// Number of samples in the ENVI Header.
        /// </summary>
        private int samples_;
        /// <summary>
        /// Number of lines in the ENVI Header.
        /// </summary>
        private int lines_;

        /// <summary>
        /// Number of bands in the ENVI Header.
        /// </summary>
        private int bands_;

        /// <summary>
        /// Data Offset.
        /// </summary>
        private int offset_;

        /// <summary>
        /// ENVI Header File Type.
        /// </summary>
        private string filetype_;

        /// <summary>
        /// Data Type for the ENVI Header.
        /// </summary>
        private int datatype_;

        /// <summary>
        /// Interleave Type.
        /// </summary>
        private string interleave_;

        /// <summary>
        /// Spectra Names capture from the Assignment data.
        /// </summary>
        private List<string> spectranames_;

        /// <summary>
        /// Captures Cube Band names.
        /// </summary>
        private List<string> bandnames_;

        /// <summary>
        /// Captures wavelengths for the cube.
        /// </summary>
        private List<double> wavelengths_;

        /// <summary>
        /// Cube specific starting x value to capture mapped information.
        /// </summary>
        private double xstart_;
        /// <summary>
        /// Cube specific starting y value to capture mapped information.
        /// </summary>
        private double ystart_;

        /// <summary>
        /// Captures file file identification.
        /// </summary>
        private int fileid_;

        /// <summary>
        /// Captures number of samples.
        /// </summary>
        public int samples {
          // Stored as given, with no range check; callers that index pixels rely on samples being
          // the row width.
          get => samples_;
            set => samples_ = value;
        }

        /// <summary>
        /// Captures number of lines.
        /// </summary>
        public int lines {
          // Stored as given; together with samples it sets how many pixels each band holds.
          get => lines_;
            set => lines_ = value;
        }

        /// <summary>
        /// Captures number of bands.
        /// </summary>
        public int bands {
          // Stored as given; wavelengths and bandnames, when filled, are read alongside this
          // count.
          get => bands_;
            set => bands_ = value;
        }

        /// <summary>
        /// Captures cube offset.
        /// </summary>
        public int offset {
          // Byte offset where data starts in the paired data file; taken straight from the header.
          get => offset_;
            set => offset_ = value;
        }

        /// <summary>
        /// Captures cube file type.
        /// </summary>
        public string filetype {
          // Kept as the raw header text; nothing here checks it against known file types.
          get => filetype_;
            set => filetype_ = value;
        }

        /// <summary>
        /// Captures cube data type.
        /// </summary>
        public int datatype {
          // Numeric code as written in the header; it decides the byte width per value when the
          // data is read.
          get => datatype_;
            set => datatype_ = value;
        }

        /// <summary>
        /// Captures cube interleave type.
        /// </summary>
        public string interleave {
          // Raw interleave text from the header; readers use it to decide how the data bytes are
          // ordered.
          get => interleave_;
            set => interleave_ = value;
        }

        /// <summary>
        /// Captures spectra names.
        /// </summary>
        public List<string> spectranames {
          // Stays null until assigned, so readers must allow for a missing list.
          get => spectranames_;
            set => spectranames_ = value;
        }

        /// <summary>
        /// Captures cube band names.
        /// </summary>
        public List<string> bandnames {
          // Stays null until assigned; no check ties its length to bands.
          get => bandnames_;
            set => bandnames_ = value;
        }

        /// <summary>
        /// Captures cube wavelengths.
        /// </summary>
        public List<double> wavelengths {
          // Stays null until assigned; no check ties its length to bands.
          get => wavelengths_;
            set => wavelengths_ = value;
        }

        /// <summary>
        /// Captures cube starting x value.
        /// </summary>
        public double xstart {
          // Map origin copied from the header without conversion.
          get => xstart_;
            set => xstart_ = value;
        }

        /// <summary>
        /// Captures cube starting y value.
        /// </summary>
        public double ystart {
          get => ystart_;
            set => ystart_ = value;
        }

        /// <summary>
        /// Captures cube file identification.
        /// </summary>
        public int fileid {
          // Identifier set by whoever fills the header; nothing here checks that it is unique.
          get => fileid_;
            set => fileid_ = value;
        }
    }
}
