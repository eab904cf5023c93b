namespace IXTADOR.Shared.Services.Lithology.DataTransferObject
{
    /// <summary>
    /// Used to transfer modified rock types between mitatix and other clients.
    /// </summary>
    public class RockTypeOverride
    {
        /// <summary>
        /// Unlike CoreLogItemOverride, colours here are required ints.
        /// </summary>
        public string _id { get; set; }
        public string Title { get; set; }
        public string ShortCode { get; set; }
        public int BaseColour { get; set; }
        public int PatternColour { get; set; }
        public string Pattern { get; set; }
        /// <summary>
        /// Points at the base RockType being overridden.
        /// </summary>
        public string RockTypeId { get; set; }
        public string Schema { get; set; }
    }
}
