/*
 * Stores a borehole identifier as given, plus a culture-invariant lowercase copy computed once at
 * construction. A null identifier throws.
 */
namespace Mitatix.App.Common.Components.ReportManagement.Imports
{
    public class BoreholeIdentifier
    {
        public BoreholeIdentifier(string identifier)
        {
            Value = identifier;
            Lowercased = identifier.ToLowerInvariant();
        }

        public string Value { get; }
        public string Lowercased { get; }
    }
}
