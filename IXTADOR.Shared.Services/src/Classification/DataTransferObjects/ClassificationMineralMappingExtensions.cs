/*
 * Turns in-memory classification mappings into the save-format DTOs. The list overload calls the
 * single-mapping converter once per item, in order. That converter does a generic UnsafeConvert
 * and then overwrites the members whose types differ from the source: the sensor, the mineral
 * group array and the nested group. The camelCase flag follows each target's naming: lower camel
 * case for the mapping and mineral groups, upper case for the group.
 */
using IXTADOR.Shared.Services.General.Extensions;

namespace IXTADOR.Shared.Services.Classification.DataTransferObjects
{
    using System.Collections.Generic;

    public static class ClassificationMineralMappingExtensions
    {
        #region ClassificationMineralMapping

        public static List<ClassificationMineralMappingSaveFormat>
            ToSaveFormat(this List<ClassificationMapping> classifications)
        {
            var convertedClassifications = new List<ClassificationMineralMappingSaveFormat>();
            // An empty list gives an empty list; a null list throws on enumeration.
            foreach (var classification in classifications)
            {
                var convertedClassification = classification.ToSaveFormat();
                convertedClassifications.Add(convertedClassification);
            }
            return convertedClassifications;
        }

        public static ClassificationMineralMappingSaveFormat ToSaveFormat(this ClassificationMapping classification)
        {
            var convertedClassification = classification
                .UnsafeConvert<ClassificationMineralMappingSaveFormat>(camelCase: true);

            // The save format holds the Sensor as a plain int.
            convertedClassification.sensorId = (int)classification.SensorId;

            var groupings = new List<MineralGroupMappingSaveFormat>();
            // Each mineral group goes through its own converter. A null MineralGroup would throw
            // here.
            foreach (var mineralGroup in classification.MineralGroup)
            {
                var convertedMineralGroup = mineralGroup.ToSaveFormat();
                groupings.Add(convertedMineralGroup);
            }

            convertedClassification.mineralGroup = groupings.ToArray();

            // The nested group is replaced by its own save format, which keeps upper-case names
            // instead of the camel case used above.
            convertedClassification.classificationGroup =
                classification.ClassificationGroup.ToSaveFormat();
            return convertedClassification;
        }

        #endregion
        #region Classification Group

        public static ClassificationGroupSaveFormat ToSaveFormat(this ClassificationGroup classification)
        {
            var convertedClassificationGroup = classification
                .UnsafeConvert<ClassificationGroupSaveFormat>(camelCase: false);

            // The save format stores the SOM level as the text from its ToString rather than as a
            // SomLevel value.
            convertedClassificationGroup.SOMLEVELNAME = classification.SOMLEVELNAME.ToString();

            return convertedClassificationGroup;
        }

        #endregion
        #region MineralGroup

        public static MineralGroupMappingSaveFormat ToSaveFormat(this MineralClassMapping mineralGroup)
        {
            // Maps Title, R, G, B and the other members onto their lower-camel counterparts in the
            // target.
            return mineralGroup.UnsafeConvert<MineralGroupMappingSaveFormat>(camelCase: true);
        }

        #endregion
    }
}
