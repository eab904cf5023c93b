/*
 * Describes a classification group as seven integer file type IDs plus a title, display rank and
 * SOM level, and gives it value equality over those seven IDs only. GetHashCode and Equals use the
 * same seven IDs, so two groups that are equal also share a hash code and can be used as
 * dictionary keys. The == operator handles nulls and identity first and then calls Equals, and
 * ToString shows the title.
 */
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Classification.DataTransferObjects
{
    using IXTADOR.Shared.Services.SpectralOperations;

    public class ClassificationGroup
    {
        public int IMG_FILETYPEID { get; set; }
        public int LIB_FILETYPEID { get; set; }
        public int MINERALMAPFILETYPEID { get; set; }
        public int MINERALLEGENDFILETYPEID { get; set; }
        public int SOMJPGFILETYPEID { get; set; }
        public int CLASSREPORTFILETYPEID { get; set; }
        public int MINERALREPORTFILETYPEID { get; set; }
        public string GROUPTITLE { get; set; }
        public int DISPLAYRANK { get; set; }
        public SomLevel SOMLEVELNAME { get; set; }

        public override int GetHashCode()
        {
            // Each shift binds tighter than ^, so every ID is shifted before the XOR, at 4-bit
            // steps. IDs above 15 spill into the next field, so different groups can collide:
            // CLASSREPORTFILETYPEID 1 gives 1<<4 = 16, and so does MINERALREPORTFILETYPEID 16 with
            // the rest 0.
            return IMG_FILETYPEID << 24 ^ LIB_FILETYPEID << 20 ^ MINERALMAPFILETYPEID << 16 ^
                   MINERALLEGENDFILETYPEID << 12 ^ SOMJPGFILETYPEID << 8 ^ CLASSREPORTFILETYPEID << 4 ^
                   MINERALREPORTFILETYPEID;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ClassificationGroup);
        }

        public bool Equals(ClassificationGroup obj)
        {
            // Equality compares the file type IDs; GROUPTITLE, DISPLAYRANK and SOMLEVELNAME are ignored.
            return obj != null && obj.IMG_FILETYPEID == IMG_FILETYPEID && obj.LIB_FILETYPEID == LIB_FILETYPEID &&
                   obj.MINERALMAPFILETYPEID == MINERALMAPFILETYPEID && obj.MINERALLEGENDFILETYPEID == MINERALLEGENDFILETYPEID &&
                   obj.SOMJPGFILETYPEID == SOMJPGFILETYPEID && obj.CLASSREPORTFILETYPEID == CLASSREPORTFILETYPEID &&
                   obj.MINERALREPORTFILETYPEID == MINERALREPORTFILETYPEID;
        }

        public static bool operator ==(ClassificationGroup c1, ClassificationGroup c2)
        {
            // The casts to object make these reference comparisons instead of calls back into this
            // operator. The first check also returns true when both sides are null.
            if ((object)c1 == c2)
                return true;

            // Exactly one side is null at this point, so the groups are unequal.
            if ((object)c1 == null)
                return false;

            if ((object)c2 == null)
                return false;

            return c1.Equals(c2);
        }

        public static bool operator !=(ClassificationGroup c1, ClassificationGroup c2)
        {
            return !(c1 == c2);
        }

        public override string ToString()
        {
            // Returns null when GROUPTITLE is unset.
            return GROUPTITLE;
        }
    }
}
