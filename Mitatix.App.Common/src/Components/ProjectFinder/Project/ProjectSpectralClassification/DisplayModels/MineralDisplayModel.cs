/*
 * A display model for a single mineral with its colour and a selection flag, plus conversions from
 * Mineral and to MineralGroup.
 */
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels
{
	public class MineralDisplayModel
	{
		public string Description { get; set; }
		public HaveColour Colour { get; set; }
		public int? MineralId { get; set; }
		public string Title { get; set; }
		public string ShortCode { get; set; }
		public bool IsSelected { get; set; }
	}
	public static class MineralDisplayModelExtensions
	{
		/// <summary>
		/// Description and IsSelected keep their defaults. The colour channels are copied into a
		/// new HaveColour.
		/// </summary>
		public static MineralDisplayModel ToDisplay(this Mineral mineral)
		{
			return new MineralDisplayModel
			{
				Title = mineral.Title,
				MineralId = mineral.MineralId,
				ShortCode = mineral.ShortCode,
				Colour = new HaveColour
				{
					R = mineral.R,
					G = mineral.G,
					B = mineral.B
				}
			};
		}

		/// <summary>
		/// MineralId is not carried over. Colour is read without a null check, so it must be set.
		/// </summary>
		public static MineralGroup ToMineralGroup(this MineralDisplayModel mineral)
		{

			return new MineralGroup
			{
				R = mineral.Colour.R,
				G = mineral.Colour.G,
				B = mineral.Colour.B,
				Title = mineral.Title,
				ShortCode = mineral.ShortCode,
				Description = mineral.Description
			};
		}
	}
}
