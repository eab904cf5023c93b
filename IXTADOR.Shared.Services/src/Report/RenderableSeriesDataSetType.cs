/*
 * Lists the dataset shapes a renderable series can take; the values are implicit and start at
 * zero.
 */
using System.ComponentModel.DataAnnotations;

namespace IXTADOR.Shared.Services.Report
{
    public enum RenderableSeriesDataSetType
    {
        XyData,

        XyzData,

        XyyData,
        AlignedXyData,
        CT,
        CB
    }
}
