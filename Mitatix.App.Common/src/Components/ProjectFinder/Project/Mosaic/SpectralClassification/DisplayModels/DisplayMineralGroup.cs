/*
 * Holds a bindable mineral group with the same change-notifying pattern as the single-mineral
 * model, plus a second short-code field and a selection flag. The extension methods build these
 * groups from transfer objects, from IMineralColour values or from group display models. Each
 * conversion runs UnsafeConvert and then sets R, G and B explicitly. Groups can also be turned
 * into editable class-mapping items, singly or as a new observable collection.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels
{
	public class DisplayMineralGroup : MvxNotifyPropertyChanged, IMineralColour, IXTADOR.Shared.Services.General.ISelectableListItem
    {
        public string ObjectType
        {
            get { return objectType; }
            set
            {
                if (string.Equals(objectType, value)) return;
                objectType = value;
                RaisePropertyChanged(() => ObjectType);
            }
        }
        /// <summary>
        /// A new instance reports the type's own name until the value is assigned.
        /// </summary>
        private string objectType = nameof(DisplayMineralGroup);

        public string _id
		{
			get { return __id; }
			set
            {
                if (string.Equals(__id, value)) return;
                __id = value;
                RaisePropertyChanged(() => _id);
            }
		}
        private string __id;

		public int MineralGroupId
		{
			get { return mineralGroupId; }
			set
			{
				if (mineralGroupId == value) return;
				mineralGroupId = value;
				RaisePropertyChanged(() => MineralGroupId);
			}
		}
        private int mineralGroupId;

        public string Title
        {
            get { return title; }
            set
            {
                if (string.Equals(title, value)) return;
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        private string title;

        public int R
        {
            get { return r; }
            set
            {
                if (r == value) return;
                r = value;
                RaisePropertyChanged(()=>R);
            }
        }
        private int r;

        public int G
        {
            get { return g; }
            set
            {
                if (g == value) return;
                g = value;
                RaisePropertyChanged(() => G);
            }
        }
        private int g;

        public int B
        {
            get { return b; }
            set
            {
                if (b == value) return;
                b = value;
                RaisePropertyChanged(() => B);
            }
        }
        private int b;

        public string Description
		{
			get { return description; }
			set
            {
                if (string.Equals(description, value)) return;
                description = value;
                RaisePropertyChanged(() => Description);
            }
		}
        private string description;

		/// <summary>
		/// ShortCode and Short_Code have separate backing fields and setters; changing one leaves
		/// the other as it was.
		/// </summary>
		public string ShortCode
		{
			get { return shortCode; }
			set
            {
                if (string.Equals(shortCode, value)) return;
                shortCode = value;
                RaisePropertyChanged(() => ShortCode);
            }
		}
        private string shortCode;

		/// <summary>
		/// Only the conversion code fills this field; the editable mapping built by
		/// ToEditableMineral reads ShortCode instead.
		/// </summary>
		public string Short_Code
		{
			get { return short_Code; }
			set
            {
                if (string.Equals(short_Code, value)) return;
                short_Code = value;
                RaisePropertyChanged(() => Short_Code);
            }
		}
        private string short_Code;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }
        private bool isSelected;
	}

    public static class DisplayMineralGroupExtensions
    {
        /// <summary>
        /// The transfer object's R, G and B are nullable, and a null component becomes 0. For
        /// example, R null, G 128 and B 64 give a display colour of (0, 128, 64).
        /// </summary>
        public static DisplayMineralGroup ToDisplay(this MineralGroup mineral)
        {
            var display = mineral.UnsafeConvert<DisplayMineralGroup>();
            display.R = mineral.R ?? 0;
            display.G = mineral.G ?? 0;
            display.B = mineral.B ?? 0;
            return display;
        }

        /// <summary>
        /// Unlike the transfer-object overload, the interface already supplies plain ints, so they
        /// are copied as they are.
        /// </summary>
        public static DisplayMineralGroup ToDisplayMineralGroup(this IMineralColour mineral)
        {
            var display = mineral.UnsafeConvert<DisplayMineralGroup>();
            display.R = mineral.R;
            display.G = mineral.G;
            display.B = mineral.B;
            return display;
        }

        /// <summary>
        /// Wraps the colour in a new HaveColour and copies the description, title and ShortCode.
        /// The id, MineralGroupId, Short_Code and selection are not copied.
        /// </summary>
        public static EditableMineralClassMappingDisplay ToEditableMineral(this DisplayMineralGroup mineralGroup)
        {
            return new EditableMineralClassMappingDisplay
            {
                Colour =
                    new HaveColour
                    {
                        R = mineralGroup.R,
                        G = mineralGroup.G,
                        B = mineralGroup.B
                    },
                Description = mineralGroup.Description,
                Title = mineralGroup.Title,
                ShortCode = mineralGroup.ShortCode
            };
        } 

        /// <summary>
        /// Builds a new collection with one editable item per group, in input order. Duplicates are
        /// kept, and an empty input gives an empty collection.
        /// </summary>
        public static MvxObservableCollection<EditableMineralClassMappingDisplay> ToEditableMineral(this IEnumerable<DisplayMineralGroup> mineralGroups)
        {
            var mvxObservableCollection = new MvxObservableCollection<EditableMineralClassMappingDisplay>();
            // A null sequence throws here as soon as the loop starts.
            foreach (var group in mineralGroups)
            {
                mvxObservableCollection.Add(group.ToEditableMineral());
            }
            return mvxObservableCollection;
        }

        /// <summary>
        /// Builds a new collection in list order, converting each model through the single-item
        /// ToDisplay below.
        /// </summary>
        public static MvxObservableCollection<DisplayMineralGroup> ToDisplay(this List<MineralGroupDisplayModel> mineralGroups)
        {
            var mvxObservableCollection = new MvxObservableCollection<DisplayMineralGroup>();
            foreach (var group in mineralGroups)
            {
                mvxObservableCollection.Add(group.ToDisplay());
            }
            return mvxObservableCollection;
        }

        public static DisplayMineralGroup ToDisplay(this MineralGroupDisplayModel displayModel)
        {
            // The colour is read from the nested Colour object, so a model whose Colour is null
            // throws a NullReferenceException.
            var display = displayModel.UnsafeConvert<DisplayMineralGroup>();
            display.R = displayModel.Colour.R;
            display.G = displayModel.Colour.G;
            display.B = displayModel.Colour.B;
            return display;
        }
    }
}
