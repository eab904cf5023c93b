/*
 * Report shape for a user's masking status: rejected and incomplete entries as strings, an
 * outstanding core-mask QA/QC count, and per-mask-type counts.
 */
namespace IXTADOR.Shared.Services.ImageMaskProduct.Report.DataTransferObjects
{
    public class UserMaskingReport
    {
        public string[] Rejected { get; set; }
        public string[] Incomplete { get; set; }
        public int TotalCoreMaskQAQCOutstanding { get; set; }
        public MaskCount[] TotalQAQCPassedInLast60Days { get; set; }
    }

    public class MaskCount
    {
        public string MaskType { get; set; }
        public int Count { get; set; }
    }
}
