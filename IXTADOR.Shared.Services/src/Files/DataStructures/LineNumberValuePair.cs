/*
 * Immutable struct pairing an integer line number with a double value, both fixed at construction.
 */
namespace IXTADOR.Shared.Services.Files.DataStructures
{
    public struct LineNumberValuePair
    {
        public LineNumberValuePair(int lineNumber, double value)
        {
            LineNumber = lineNumber;
            Value = value;
        }

        public int LineNumber { get; }
        public double Value { get; }
    }
}
