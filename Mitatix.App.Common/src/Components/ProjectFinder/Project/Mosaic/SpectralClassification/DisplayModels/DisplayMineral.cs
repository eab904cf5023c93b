/*
 * Holds a bindable mineral entry with an id, a numeric mineral id, a title, separate R, G and B
 * integers, a description, a short code, a hex colour string and a selection flag. Each setter
 * returns early on an equal value and otherwise stores the value and raises a change notification
 * for that property. The extension methods convert any IMineralColour into this type and then copy
 * its colour explicitly. They also map the entry back to a MineralGroup transfer object.
 */
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.Parsing;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels
{
	public class DisplayMineral : MvxNotifyPropertyChanged, IMineralColour, IPolymorphicColour, IPolymorphicJsonObject, IEditableColour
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
        /// A new instance reports its own type name here until the value is assigned.
        /// </summary>
        private string objectType = nameof(DisplayMineral);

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

		public int MineralId
		{
			get { return mineralId; }
			set
			{
				if (mineralId == value) return;
				mineralId = value;
				RaisePropertyChanged(() => MineralId);
			}
		}
        private int mineralId;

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

        /// <summary>
        /// R, G and B accept any int; nothing here limits them to 0–255.
        /// </summary>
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
		/// RgbHex is stored separately from R, G and B; setting either side does not update the
		/// other.
		/// </summary>
		public string RgbHex
		{
			get { return rgbHex; }
			set
            {
                if (string.Equals(rgbHex, value)) return;
                rgbHex = value;
                RaisePropertyChanged(() => RgbHex);
            }
		}
        private string rgbHex;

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

    public static class DisplayMineralExtensions
    {
        /// <summary>
        /// Runs UnsafeConvert first, then assigns R, G and B straight from the interface, so the
        /// result takes its colour from the source's own integer values whatever the conversion
        /// produced for them.
        /// </summary>
        public static DisplayMineral ToDisplay(this IMineralColour mineral)
        {
            var display = mineral.UnsafeConvert<DisplayMineral>();
            display.R = mineral.R;
            display.G = mineral.G;
            display.B = mineral.B;
            return display;
        }
        public static IXTADOR.Shared.Services.Mineral.DataTransferObjects.MineralGroup ToMineralGroup(this DisplayMineral display)
        {
            // The short code is written to both ShortCode and Short_Code, and MineralId becomes
            // MineralGroupId. RgbHex, IsSelected and ObjectType are not carried over.
            return new IXTADOR.Shared.Services.Mineral.DataTransferObjects.MineralGroup
            {
                R = display.R,
                G = display.G,
                B = display.B,
                ShortCode = display.ShortCode,
                Title = display.Title,
                Description = display.Description,
                Short_Code = display.ShortCode,
                MineralGroupId = display.MineralId,
                _id = display._id
            };
        }
        
    }
}
