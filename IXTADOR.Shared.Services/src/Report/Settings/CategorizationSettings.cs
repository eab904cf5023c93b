/*
 * Holds how one series is split into coloured categories: an id, the category list and the chosen
 * palette title, which defaults to the first palette. Each CategorizationItem covers a From–To
 * range and takes its colour from a custom colour first, then a base colour, then a colour built
 * from raw R, G and B values. Equality compares content on both types.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Report.DisplayModels;

namespace IXTADOR.Shared.Services.Report.Settings;

public class CategorizationSettings
{
    /// <summary>
    /// Both constructors copy this palette's title, so a new instance never starts with a null
    /// palette selection.
    /// </summary>
    public static ColorPaletteDisplayModel DefaultColorPalette { get; } =
        ColorPaletteDisplayModel.ColorPalettes[0];

    public CategorizationSettings()
    {
        SelectedColorPalette = DefaultColorPalette.Title;
    }

    public CategorizationSettings(string uniqueId) : this()
    {
        UniqueId = uniqueId;
    }

    public string UniqueId { get; set; }

    public List<CategorizationItem> Categories { get; set; }
    public string SelectedColorPalette { get; set; }

    /// <summary>
    /// Hashes only UniqueId, which Equals also requires to match, so equal settings hash alike. A
    /// null UniqueId throws here.
    /// </summary>
    public override int GetHashCode()
    {
        return UniqueId.GetHashCode();
    }


    public override bool Equals(object obj)
    {
        if (obj is CategorizationSettings categorizationSettings)
            return UniqueId == categorizationSettings.UniqueId &&
                   Categories.AreEqual(categorizationSettings.Categories) &&
                   SelectedColorPalette == categorizationSettings.SelectedColorPalette;
        return false;
    }
}

public class CategorizationItem : BaseLegendItemDisplayModel
{
    public double From { get; set; }
    public double To { get; set; }
    /// <summary>
    /// Title wins when it is set; otherwise the name is built from From and To, each formatted to
    /// significant figures and joined by a hyphen.
    /// </summary>
    public override string Name => Title ?? $"{From.ToSignificantFigures()}-{To.ToSignificantFigures()}";
    public string Description { get; set; }
    public double FromPercent { get; set; }
    public double ToPercent { get; set; }
    public CategorizationMode Mode { get; set; }

    /// <summary>
    /// Reads go through Colour, so at least one colour source must be set. A write updates
    /// JsonColour if it exists; otherwise it creates one holding just this channel, but only when
    /// BaseColour is null. When a base colour is present, writes are dropped. Setting R, G and B in
    /// turn, as deserialization does, fills one JsonColour.
    /// </summary>
    public override int R
    {
        get => Colour.R;
        set
        {
            if (JsonColour != null)
                JsonColour.R = value;
            else if (BaseColour == null)
                JsonColour = new HaveColour { R = value };
        }
    }

    public override int G
    {
        get => Colour.G;
        set
        {
            if (JsonColour != null)
                JsonColour.G = value;
            else if (BaseColour == null)
                JsonColour = new HaveColour { G = value };
        }
    }


    public override int B
    {
        get => Colour.B;
        set
        {
            if (JsonColour != null)
                JsonColour.B = value;
            else if (BaseColour == null)
                JsonColour = new HaveColour { B = value };
        }
    }

    /// <summary>
    /// Mode and CustomColour are left out of the hash, but Equals compares both, so equal items
    /// still hash equal.
    /// </summary>
    public override int GetHashCode()
    {
        return From.GetHashCode() ^ To.GetHashCode()
                                  ^ FromPercent.GetHashCode()
                                  ^ ToPercent.GetHashCode()
                                  ^ Name.GetHashCode()
                                  ^ R.GetHashCode()
                                  ^ G.GetHashCode()
                                  ^ B.GetHashCode();
    }

    /// <summary>
    /// Doubles are compared with ==, so ranges and percents must match exactly.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is CategorizationItem categorizationItem)
            return From == categorizationItem.From
                   && To == categorizationItem.To
                   && Name == categorizationItem.Name
                   && R == categorizationItem.R
                   && G == categorizationItem.G
                   && B == categorizationItem.B
                   && Mode == categorizationItem.Mode
                   && ToPercent == categorizationItem.ToPercent
                   && FromPercent == categorizationItem.FromPercent
                   && CustomColour.IsEqualTo(categorizationItem.CustomColour);
        return false;
    }

    /// <summary>
    /// used to set the colour. Contained in the legend entry
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public IHaveColour Colour => CustomColour ?? (IHaveColour)BaseColour ?? JsonColour;

    /// <summary>
    /// if/how we should colour our series lines
    /// </summary>
    public CustomColourSource CustomColourSource { get; set; }

    /// <summary>
    /// Kept out of JSON itself; it is filled only through the R, G and B setters.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public HaveColour JsonColour { get; private set; }

    public IPolymorphicColour CustomColour { get; set; }
    public SimpleColour? BaseColour { get; set; }
}
