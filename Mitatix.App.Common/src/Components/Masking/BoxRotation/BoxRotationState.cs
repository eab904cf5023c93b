/*
 * Holds the display state of one box rotation; HasError, Done and Message are computed from Busy
 * and Error and are not stored.
 */
namespace Mitatix.App.Common.Components.Masking.BoxRotation
{
	public class BoxRotationState
	{
		public string _id { get; set; }
		public string BoxName { get; set; }
		public bool Busy { get; set; }
		public string Error { get; set; }
		public bool HasError { get { return !string.IsNullOrEmpty(Error); } }
		public bool Done { get { return !Busy && !HasError; } }
		public string Message
		{
			get
			{
				// Busy takes precedence, so a busy state that also has an error still shows the
				// progress text.
				return Busy
					? "Rotating box..."
					: (!string.IsNullOrEmpty(Error) ? Error : "Box Rotated");
			}
		}
		public double StartDepth { get; set; }
		public int Rotation { get; set; }

		public object RetryCommand { get; set; }
	}
}
