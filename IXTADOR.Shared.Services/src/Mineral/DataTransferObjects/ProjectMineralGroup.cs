/*
 * A mineral group within a project that records which classifications use it and whether it is
 * locked. It redefines equality by colour, lock flag, title and description, with a matching hash.
 */
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.Mineral.DataTransferObjects
{
    public class ProjectMineralGroup : MineralGroup
    {
        public List<ClassificationIdentifier> UsedBy { get; set; }
        public bool? Locked { get; set; }

        /// <summary>
        /// Objects are equal when they are project mineral groups with the same colour, lock flag,
        /// title and description.
        /// </summary>
        public override bool Equals(object obj)
        {
            // MineralGroup does not override Equals, so this is the reference check.
            if (base.Equals(obj)) return true;
            if (obj == null) return false;

            var other = obj as ProjectMineralGroup;
            if (other == null) return false;

            // UsedBy, ids and short codes are not compared, so groups with different ids can still
            // be equal.
            return Equals(R, other.R) && Equals(G, other.G) && Equals(B, other.B)
                && Equals(Locked, other.Locked)
                && Equals(Description, other.Description) && Equals(Title, other.Title);
        }

        public override int GetHashCode()
        {
            // Packs the colour bits and lock flag before XORing in the string hashes; for example,
            // R 1 with the rest 0 and unlocked gives 1 << 18 = 262144. Components above 255 spill
            // into the neighbouring bit ranges.
            return ((R.GetValueOrDefault() << 18)
                | (G.GetValueOrDefault() << 10)
                | (B.GetValueOrDefault() << 2)
                | (Locked.GetValueOrDefault() ? 1 : 0))
                ^ (Description?.GetHashCode() ?? 0)
                ^ (Title?.GetHashCode() ?? 0);

        }
    }
}
