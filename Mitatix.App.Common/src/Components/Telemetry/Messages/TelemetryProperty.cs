/*
 * Fixed property names that can be used as keys in telemetry property dictionaries. Some values
 * contain spaces, such as "Core Length", so they must be matched verbatim.
 */
namespace Mitatix.App.Common.Components.Telemetry.Messages
{
    /// <summary>
    /// List of Telemetric property
    /// </summary>
    public class TelemetryProperty
    {
        #region Const property

        public const string MaskingType = "Masking Type";
        public const string Project = "Project";
        public const string Borehole = "Borehole";
        public const string Box = "Box";
        public const string CoreLength = "Core Length";
        public const string Sensor = "Sensor";
        public const string Section = "Section";
        public const string Product = "Product";
        public const string Type = "Type";

        #endregion Const property
    }
}
