/*
 * Wraps a core log item as a polymorphic colour. Assigning CoreLog copies its integer BaseColour
 * into R, G and B, which can then be changed on their own. ShortCode and BaseColour tolerate a
 * missing log, returning null and 0, while _id and Title read CoreLog directly.
 */
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Report.Settings.DisplayModels;

public class DisplayLithology : ILithologyColour, IPolymorphicColour
{
    private ICoreLogItem _coreLog;

    public string _id => CoreLog._id;
    public string Title => CoreLog.Title;

    public string ObjectType { get; set; } = nameof(DisplayLithology);

    public int R { get; set; }
    public int G { get; set; }
    public int B { get; set; }

    public string ShortCode => CoreLog?.ShortCode;
    public int BaseColour => CoreLog?.BaseColour ?? 0;

    public bool IsSelected { get; set; }

    public ICoreLogItem CoreLog

    {
        get => _coreLog;
        set
        {
            _coreLog = value;

            // Assigning null keeps the previous R, G and B values.
            if (value != null)
            {
                var colour = value.BaseColour.AsColour();
                R = colour.R;
                G = colour.G;
                B = colour.B;
            }
        }
    }
}

public static class DisplayLithologyExtensions
{
    public static DisplayLithology ToDisplay(this ICoreLogItem coreLog)
    {
        return new() { CoreLog = coreLog };
    }
}
