/*
 * Carries only its type string and no payload, so handlers can react to it by type alone.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance.Actions
{
    public class ClearQualityAssuranceOverrideError: Message
    {
        public const string Type = "ClearQualityAssuranceOverrideError";

        public ClearQualityAssuranceOverrideError()
            : base(Type)
        {
        }
    }
}
