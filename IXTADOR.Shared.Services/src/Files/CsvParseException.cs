/*
 * Exception for CSV parsing errors; the parameterless form supplies a fixed message, and the
 * others pass message and inner exception to Exception.
 */
using System;

namespace IXTADOR.Shared.Services.Files
{
    public class CsvParseException : Exception
    {
        public CsvParseException()
            : base("An error occurred while parsing the CSV file.")
        {
        }

        public CsvParseException(string message)
            : base(message)
        {
        }

        public CsvParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
