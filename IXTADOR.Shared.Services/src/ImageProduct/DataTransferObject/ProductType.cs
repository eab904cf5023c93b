/*
 * Kinds of image product: Image, MineralLegend and HeatMap, numbered 0 to 2.
 */
namespace IXTADOR.Shared.Services.ImageProduct.DataTransferObject
{
    public enum ProductType
    {
        Image,
        MineralLegend,
        HeatMap
    }
}
