/*
 * Picks one of the colour lists in ColourRanges according to a RangeType and exposes it as a
 * sequence of MyColour objects. The parameterless constructor and any RangeType without a case
 * both fall back to the rainbow list. The conversion is a deferred LINQ projection, so no MyColour
 * is built until Colours is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;


namespace Mitatix.App.Common.ViewModels
{
	public class RainbowColourSpectrum
	{
		/// <summary>
		/// Because Select is deferred, each enumeration wraps the source entries in new MyColour
		/// instances. Two enumerations therefore yield different objects built from the same
		/// entries.
		/// </summary>
		public IEnumerable<MyColour> Colours { get; private set; }

		public RainbowColourSpectrum()
		{
			// Gives the same result as passing RangeType.Rainbow.
			Colours = ColourRanges.RainbowColourSpectrum.Select(x => new MyColour(x));
		}

		public RainbowColourSpectrum(RangeType rangeType)
		{
			// Each case maps one RangeType value to its ColourRanges list, and every branch uses
			// the same projection.
			switch (rangeType) {
				case RangeType.Rainbow:
					Colours = ColourRanges.RainbowColourSpectrum.Select(x => new MyColour(x));
					break;
				case RangeType.RaindbowHardSoft:
					Colours = ColourRanges.RainbowColourHardSoftSpectrum.Select(x => new MyColour(x));
					break;
				case RangeType.GreenRed:
					Colours = ColourRanges.GreenRedColourSpectrum.Select(x => new MyColour(x));
					break;
				case RangeType.Greyscale:
					Colours = ColourRanges.GreyscaleColourSpectrum.Select(x => new MyColour(x));
					break;
				case RangeType.ColorsGradBlue:
					Colours = ColourRanges.ColorsGradBlueSpectrum.Select(x => new MyColour(x));
					break;
				case RangeType.ColorsGradCyan:
					Colours = ColourRanges.ColorsGradCyanSpectrum.Select(x => new MyColour(x));
					break;
				case RangeType.ColorsGradGreen:
					Colours = ColourRanges.ColorsGradGreenSpectrum.Select(x => new MyColour(x));
					break;
				case RangeType.ColorsGradMagenta:
					Colours = ColourRanges.ColorsGradMagentaSpectrum.Select(x => new MyColour(x));
					break;
				case RangeType.ColorsGradRed:
					Colours = ColourRanges.ColorsGradRedSpectrum.Select(x => new MyColour(x));
					break;
				case RangeType.ColorsGradYellow:
					Colours = ColourRanges.ColorsGradYellowSpectrum.Select(x => new MyColour(x));
					break;
				case RangeType.ColorsRainbowNoBlack:
					Colours = ColourRanges.ColorsRainbowNoBlackSpectrum.Select(x=>new MyColour(x));
					break;
				case RangeType.ColorsRedGreenBlue:
					Colours = ColourRanges.ColorsRedGreenBlueSpectrum.Select(x => new MyColour(x));
					break;
				case RangeType.ColorsRedMagentaCyan:
					Colours = ColourRanges.ColorsRedMagentaCyanSpectrum.Select(x=> new MyColour(x));
					break;
				case RangeType.ColorsRedYellowGreen:
					Colours = ColourRanges.ColorsRedYellowGreenSpectrum.Select(x=> new MyColour(x));
					break;
				case RangeType.Colour256Spectrum:
					Colours = ColourRanges.Colour256Spectrum.Select(x => new MyColour(x));
					break;
				case RangeType.ColourEarthySpectrum:
					Colours = ColourRanges.ColourEarthySpectrum.Select(x => new MyColour(x));
					break;
				case RangeType.ColourVGASpectrum:
					Colours = ColourRanges.ColourVGASpectrum.Select(x => new MyColour(x));
					break;
				// A value without a case, such as an integer cast to RangeType that is outside the
				// enum, gets the rainbow list, so Colours is never left null.
				default:
					Colours = ColourRanges.RainbowColourSpectrum.Select(x => new MyColour(x));
					break;
			}
		}



	}
}
