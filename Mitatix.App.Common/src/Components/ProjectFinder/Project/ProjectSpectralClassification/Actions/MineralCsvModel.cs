/*
 * Row shape for the mineral classification CSV. Every property is pre-formatted text filled by
 * ToCsvModel, and each CsvOption attribute gives a label and an index from 0 to 5.
 */
using IXTADOR.Shared.Services.Files;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class MineralCsvModel
    {
        [CsvOption("Mineral Name", 0)]
        public string MineralName { get; set; }

        [CsvOption("Number of Uses", 1)]
        public string NumberOfUses { get; set; }

        /// <summary>
        /// Description and the three colour channels carry a null label in their CsvOption.
        /// </summary>
        [CsvOption(null, 2)]
        public string Description { get; set; }

        [CsvOption(null, 3)]
        public string R { get; set; }

        [CsvOption(null, 4)]
        public string G { get; set; }

        [CsvOption(null, 5)]
        public string B { get; set; }
    }
}
