/*
 * Type discriminator strings for report JSON; each value equals the name of its constant.
 */
namespace Mitatix.App.Common.General.JsonConverters
{
    public static class ConstructedReportObjectTypes
    {
        public const string ImportedReport = nameof(ImportedReport);
        public const string ConstructedReport = nameof(ConstructedReport);
    }
}
