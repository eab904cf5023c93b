/*
 * Holds the nullable mask QA/QC flags and rejection reason sent as a product override body.
 */
namespace IXTADOR.Shared.Services.ProductOverride
{
	public class OverrideQaqcDataObject
	{
		public bool? boxMaskQAQC { get; set; }
		public bool? coreMaskQAQC { get; set; }
		public bool? coreMaskComplete { get; set; }
		public bool? coreMaskRejected { get; set; }
		public string coreMaskRejectedReason { get; set; }
	}
}
