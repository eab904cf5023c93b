/*
 * Turns a matrix of class numbers into a 4-byte-per-pixel image buffer coloured by the mineral
 * class mappings selected in the shared classification state. Each read of Data fetches the matrix
 * for the selected filter, from a per-filter cache when present, and checks it against Width and
 * Height. It then builds a class-number-to-colour table, which depends on whether the edit tab is
 * the selected tab, and fills the buffer row by row in parallel. UnsavedMineralClassMapping pairs
 * the original and edited versions of a mapping for one filter and derives a title and a status
 * text from which of the two exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.SpectralOperations;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.General;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels
{
	public class SpectralDisplayImage : ISpectralDisplayImage
	{
		// a color changes with black background
		public static readonly byte[] TransparentColor = new byte[4];
		/// <summary>
		/// Bytes are in blue, green, red, alpha order, as in GetColorForClassNumber, so this is
		/// opaque black while the zero array above has alpha 0.
		/// </summary>
		public static readonly byte[] BlackColor = new byte[] { 0x0, 0x0, 0x0, 0xff };

		// cache these matrices instead of re-instantiating for memory performance
		private readonly SafeDictionary<SpectralClassificationFilter, int[][]> _classMatrices =
			new SafeDictionary<SpectralClassificationFilter, int[][]>();

		private IClassNumberRetriever _classNumberRetriever;

		private SpectralClassificationState _state;

		public SpectralDisplayImage(IClassNumberRetriever classNumberRetriever,
			SpectralClassificationState spectralClassificationState)
		{
			_classNumberRetriever = classNumberRetriever;
			_state = spectralClassificationState;
		}

		/// <summary>
		/// A retriever that reports no width or height yields 0 here, and GenerateDataBytes then
		/// returns null.
		/// </summary>
		public int Width => _classNumberRetriever.Width ?? 0;

		public int Height => _classNumberRetriever.Height ?? 0;

		public bool BlackBackground { get; internal set; }

		/// <summary>
		/// The background is chosen again on every read, so toggling BlackBackground takes effect
		/// on the next Data read without clearing the matrix cache.
		/// </summary>
		private byte[] _background => BlackBackground ? BlackColor : TransparentColor;

		/// <summary>
		/// Rebuilt on every get: each read allocates a new buffer of Width*Height*4 bytes or
		/// returns null.
		/// </summary>
		public byte[] Data => GenerateDataBytes();

		private static byte[] GetColorForClassNumber(int? classNumber,
			IEnumerable<EditableMineralClassMappingDisplay> selectedMineralClassMappings,
			SpectralTabItem lastSelected, byte[] background)
		{
			// The clone means that writing colour bytes below never alters the shared
			// TransparentColor or BlackColor arrays.
			var colorBytes = (byte[]) background.Clone();
			if (classNumber.HasValue && classNumber > 0)
			{
				var cn = classNumber.Value;
				// The first selected mapping that lists this class number wins; if two mappings
				// share a number, the later one is never used for it.
				var mineralGroup =
					selectedMineralClassMappings.FirstOrDefault(x => x.ClassNumbers.FirstOrDefault(n => n.Number == cn) != null);
				if (mineralGroup != null)
				{
					// On the edit tab a class gets its own colour, and only while that class
					// number is selected; otherwise it keeps the background. On any other tab,
					// every class in the mapping gets the mapping's colour. For example, class 5
					// with its own colour (200,0,0) and a mapping colour of (10,20,30) is drawn as
					// R 10, G 20, B 30 off the edit tab. On the edit tab it is drawn as R 200, G
					// 0, B 0 when selected, or as the background when not.
					if (lastSelected == SpectralTabItem.EditTabItem)
					{
						var displayMineral = mineralGroup.ClassNumbers.FirstOrDefault(n => n.Number == cn);
						if (displayMineral.IsSelected)
						{
							// Blue = 0
							colorBytes[0] = (byte) displayMineral.Colour.B;
							// Green = 1
							colorBytes[1] = (byte) displayMineral.Colour.G;
							// Red = 2
							colorBytes[2] = (byte) displayMineral.Colour.R;
							// Alpha = 3
							colorBytes[3] = 255;
						}
					}
					else
					{
						// Blue = 0
						colorBytes[0] = (byte) mineralGroup.Colour.B;
						// Green = 1
						colorBytes[1] = (byte) mineralGroup.Colour.G;
						// Red = 2
						colorBytes[2] = (byte) mineralGroup.Colour.R;
						// Alpha = 3
						colorBytes[3] = 255;
					}
				}
			}
			return colorBytes;
		}

		private static SafeDictionary<int, byte[]> GenerateImageColors(
			IEnumerable<EditableMineralClassMappingDisplay> selectedMineralClassMappings, SpectralTabItem lastSelected,
			byte[] background)
		{
			var imageColors = new SafeDictionary<int, byte[]>();

			byte[] colorBytes = null;
			foreach (var mineral in selectedMineralClassMappings)
			{
				foreach (var class_num in mineral.ClassNumbers)
				{
					// Each listed class number is resolved through the full lookup, so a number
					// listed by two mappings still takes the first mapping's colour.
					colorBytes = GetColorForClassNumber(class_num.Number, selectedMineralClassMappings, lastSelected, background);
					// A number seen again keeps the colour stored the first time; numbers that are
					// 0 or negative are stored with the background colour.
					if (!imageColors.ContainsKey(class_num.Number))
					{
						imageColors.Add(class_num.Number, colorBytes);
					}
				}
			}
			return imageColors;
		}

		private byte[] GenerateDataBytes()
		{
			int[][] classMatrix;
			// The matrix is cached per selected filter. A null matrix is not cached, so the
			// retriever is asked again on the next read.
			if (!_classMatrices.TryGetValue(_state.SelectedSpectralClassificationFilter.Object, out classMatrix))
			{
				classMatrix = _classNumberRetriever.ClassNumberMatrix();
				if (classMatrix != null)
					_classMatrices.Add(_state.SelectedSpectralClassificationFilter.Object, classMatrix);
			}

			var height = Height;
			var width = Width;

			// The matrix must have Height rows, and its first row must have Width entries. For
			// example, Height 2 and Width 3 need two rows with a first row of length 3; any
			// mismatch returns null.
			if (classMatrix == null || height == 0 || width == 0 || height != classMatrix.Length || width != classMatrix[0].Length)
			{
				return null;
			}

			// With no mappings selected, the result is null rather than an image filled with
			// background.
			if (classMatrix != null && _state.SelectedClassificationMappings.Object.Count > 0)
			{
				var colors = GenerateImageColors(_state.SelectedClassificationMappings.Object, _state.SelectedTabControl,
					_background);
				return GetData(classMatrix, colors, height, width, _background);
			}
			return null;
		}

		private static byte[] GetData(int[][] classMatrix, SafeDictionary<int, byte[]> classColour, int height, int width,
			byte[] defaultColour)
		{
			// The layout is row-major with 4 bytes per pixel, so pixel (x, y) starts at (y*width +
			// x)*4. For width 3, pixel (2, 1) starts at byte 20.
			var buf = new byte[height*width*4];

			// Rows run in parallel, and each iteration writes only the byte range of its own row,
			// so no two iterations write the same bytes.
			Parallel.For(0, height, y =>
			{
				for (var x = 0; x < width; x++)
				{
					var classNumber = classMatrix[y][x];
					byte[] colour;
					// Class 0, or a class missing from the colour table, falls back to the
					// background colour.
					if (classNumber == 0 || !classColour.TryGetValue(classNumber, out colour))
					{
						colour = defaultColour;
					}
					for (var i = 0; i < colour.Length; i++)
					{
						buf[y*width*4 + x*4 + i] = colour[i];
					}
				}
			});

			return buf;
		}
	}

    /// <summary>
    /// Pairs the original and edited versions of one mineral class mapping with the filter it
    /// belongs to and a list of recorded changes. Either version may be null.
    /// </summary>
    public class UnsavedMineralClassMapping
    {
        public MineralClassMapping Edited;
        public MineralClassMapping Original;
        public List<Tuple<string, object, Type>> Changes;
        public SpectralClassificationFilter Filter;

        public UnsavedMineralClassMapping(SpectralClassificationFilter filter, MineralClassMapping original, MineralClassMapping edited,
        List<Tuple<string, object, Type>> changes)
        {
            Original = original;
            Edited = edited;
            Changes = changes;
            Filter = filter;
        }

        public string Title
        {
            get
            {
                // The original title is used first, then the edited one, then an empty string when
                // neither version exists.
                if (Original != null)
                {
                    return Original.Title;
                }
                if (Edited != null)
                {
                    return Edited.Title;
                }
                return "";
            }
        }

        public string Status
        {
            get
            {
                // Both versions present means an edit, unless the edited version has no class
                // numbers left, which reports "No data". An original alone reports "Deleted", an
                // edited version alone reports "New", and neither gives an empty string.
                if (Original != null && Edited != null)
                {
                    if (Edited.ClassNumber.Length == 0)
                    {
                        return "No data";
                    }
                    return "Edited";
                }
                if (Original != null)
                {
                    return "Deleted";
                }
                if (Edited != null)
                {
                    return "New";
                }
                return "";
            }
        }
    }
}
