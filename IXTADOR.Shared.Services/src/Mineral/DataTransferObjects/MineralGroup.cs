/*
 * A mineral group whose R, G and B are nullable, while the colour interfaces see plain ints. The
 * explicit interface members read a missing component as 0 and write straight through to the
 * nullable properties. JsonIgnore keeps these duplicates out of serialised output.
 */
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.Mineral.DataTransferObjects
{
    public class MineralGroup : IMineralColour, IEditableColour, IPolymorphicColour
    {
        public string _id { get; set; }
        public int? MineralGroupId { get; set; }
        public string Title { get; set; }
        public int? R { get; set; }
        public int? G { get; set; }
        public int? B { get; set; }
        public string Description { get; set; }
        public string ShortCode { get; set; }
        /// <summary>
        /// ShortCode and Short_Code are independent properties; nothing here copies one into the
        /// other.
        /// </summary>
        public string Short_Code { get; set; }


        [JsonIgnore]
        int IHaveColour.R => R.GetValueOrDefault();

        [JsonIgnore]
        int IHaveColour.G => G.GetValueOrDefault();

        [JsonIgnore]
        int IHaveColour.B => B.GetValueOrDefault();

        [JsonIgnore]
        int IEditableColour.R
        {
            get => R.GetValueOrDefault();
            // Writing through the interface always stores a value, so a null component read as 0
            // and written back becomes an explicit 0.
            set => R = value;
        }

        [JsonIgnore]
        int IEditableColour.G
        {
            get => G.GetValueOrDefault();
            set => G = value;
        }

        [JsonIgnore]
        int IEditableColour.B
        {
            get => B.GetValueOrDefault();
            set => B = value;
        }

        public string ObjectType { get; set; } = nameof(MineralGroup);
    }
}
