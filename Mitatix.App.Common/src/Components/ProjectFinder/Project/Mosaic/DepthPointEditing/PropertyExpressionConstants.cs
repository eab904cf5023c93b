namespace Mitatix.App.Common.Annotations
{
    /// <summary>
    /// Names of the depth editing image's bindable properties, raised by name from their setters;
    /// each value is the name of the property it stands for.
    /// </summary>
    public static class PropertyExpressionConstants
    {
        public const string BackgroundLayer = "BackgroundLayer";
        public const string BoxId = "BoxId";
        public const string DefaultImageUri = "DefaultImageUri";
        public const string DepthPointsViewModel = "DepthPointsViewModel";
        public const string FilterSensors = "FilterSensors";
        public const string HasSpatialGroupWarning = "HasSpatialGroupWarning";
        public const string IsDisplayingImages = "IsDisplayingImages";
        public const string IsVisible = "IsVisible";
        public const string Rotation = "Rotation";
        public const string SpatialGroupWarning = "SpatialGroupWarning";
    }
}
