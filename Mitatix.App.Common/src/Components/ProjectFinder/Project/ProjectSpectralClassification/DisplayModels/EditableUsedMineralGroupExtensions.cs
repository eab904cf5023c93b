/*
 * Converts mineral groups between the stored project form, the editable model used on screen, and
 * the plain MineralGroup and Mineral transfer objects. ToEditable reads the project state to fill
 * in the project id and to build the used-by and product-count view models. The reverse
 * conversions copy back only the stored fields and leave those view-only parts out. OverrideColor
 * returns a new model and leaves the one passed in unchanged.
 */
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels
{
	public static class EditableUsedMineralGroupExtensions
	{
		/// <summary>
		/// Reads the product status once and passes it to ToProductCountModel. If UsedBy is null,
		/// both UsedByModels and ProductCountModels stay null. A null colour channel becomes 0, so
		/// R=null, G=120, B=null gives (0,120,0). A null Locked becomes false.
		/// </summary>
		private static EditableUsedMineralGroupModel ToEditable(this ProjectMineralGroup usedMineral, ProjectState state)
		{
			var productStatus = state.SpectralClassification.ProductStatus.Object;
			return new EditableUsedMineralGroupModel
			{
				_id = usedMineral._id,
				ProjectId = state._id,
				MineralGroupId = usedMineral.MineralGroupId,
				Title = usedMineral.Title,
				Colour = new HaveColour
				{
					R = usedMineral.R == null ? 0 : usedMineral.R.Value,
					G = usedMineral.G == null ? 0 : usedMineral.G.Value,
					B = usedMineral.B == null ? 0 : usedMineral.B.Value
				},
				Description = usedMineral.Description,
				ShortCode = usedMineral.ShortCode,
				Short_Code = usedMineral.Short_Code,
				UsedBy = usedMineral.UsedBy,
				Locked = usedMineral.Locked.GetValueOrDefault(),
				UsedByModels = usedMineral.UsedBy?.ToModel(state),
				ProductCountModels = usedMineral.UsedBy?.ToProductCountModel(state, productStatus),
			};
		}

		public static List<EditableUsedMineralGroupModel> ToEditable(
			this IEnumerable<ProjectMineralGroup> usedMinerals, ProjectState state)
		{
			// ToList runs the conversion right away, so the state is read at call time and not
			// when the list is later enumerated.
			return usedMinerals.Select(x => x.ToEditable(state)).ToList();
		}
		public static List<ProjectMineralGroup> ToUsedMineralGroup(this IEnumerable<EditableUsedMineralGroupModel> usedMinerals)
		{
			return usedMinerals.Select(x => x.ToUsedMineralGroup()).ToList();
		}

		public static List<MineralGroup> ToMineralGroup(this IEnumerable<EditableUsedMineralGroupModel> usedMinerals)
		{
			return usedMinerals.Select(x => x.ToMineralGroup()).ToList();
		}

		/// <summary>
		/// ProjectId, UsedByModels, ProductCountModels and Conflicts are not written back. Colour
		/// is read without a null check, so it must be set.
		/// </summary>
		private static ProjectMineralGroup ToUsedMineralGroup(this EditableUsedMineralGroupModel usedMineral)
		{
			return new ProjectMineralGroup
			{
				_id = usedMineral._id,
				MineralGroupId = usedMineral.MineralGroupId,
				Title = usedMineral.Title,
				R = usedMineral.Colour.R,
				G = usedMineral.Colour.G,
				B = usedMineral.Colour.B,
				Description = usedMineral.Description,
				ShortCode = usedMineral.ShortCode,
				Short_Code = usedMineral.Short_Code,
				UsedBy = usedMineral.UsedBy,
				Locked = usedMineral.Locked
			};
		}

		/// <summary>
		/// Like ToUsedMineralGroup, but UsedBy and Locked are dropped as well, leaving only the
		/// group's identity, text and colour.
		/// </summary>
		private static MineralGroup ToMineralGroup(this EditableUsedMineralGroupModel usedMineral)
		{
			return new MineralGroup
			{
				_id = usedMineral._id,
				MineralGroupId = usedMineral.MineralGroupId,
				Title = usedMineral.Title,
				R = usedMineral.Colour.R,
				G = usedMineral.Colour.G,
				B = usedMineral.Colour.B,
				Description = usedMineral.Description,
				ShortCode = usedMineral.ShortCode,
				Short_Code = usedMineral.Short_Code
			};
		}

		/// <summary>
		/// The colour is taken from baseMineral and every other listed field is copied from group.
		/// This includes Conflicts, which the other conversions in this class never set.
		/// </summary>
		public static EditableUsedMineralGroupModel OverrideColor(this EditableUsedMineralGroupModel group, IHaveColour baseMineral)
		{
			return new EditableUsedMineralGroupModel
			{
				_id = group._id,
				Title = group.Title,
				Locked = group.Locked,
				Description = group.Description,
				MineralGroupId = group.MineralGroupId,
				ShortCode = group.ShortCode,
				Short_Code = group.Short_Code,
				UsedBy = group.UsedBy,
				Colour = new HaveColour
				{
					R = baseMineral.R,
					G = baseMineral.G,
					B = baseMineral.B
				},
				UsedByModels = group.UsedByModels,
				Conflicts = group.Conflicts,
				ProductCountModels = group.ProductCountModels
			};
		}

		/// <summary>
		/// Produces one Mineral per group, in input order. An empty input gives an empty list.
		/// </summary>
		public static List<Mineral> ToMinerals(this IEnumerable<EditableUsedMineralGroupModel> groups)
		{
			var minerals = new List<Mineral>();
			foreach (var group in groups)
			{
				minerals.Add(group.ToMineral());
			}
			return minerals;
		}

		/// <summary>
		/// MineralGroupId becomes MineralId. Description, _id and the usage data are not carried
		/// over.
		/// </summary>
		public static Mineral ToMineral(this EditableUsedMineralGroupModel group)
		{
			return new Mineral
			{
				Title = group.Title,
				B = group.Colour.B,
				G = group.Colour.G,
				MineralId = group.MineralGroupId,
				R = group.Colour.R,
				ShortCode = group.ShortCode
			};
		}
	}
}
