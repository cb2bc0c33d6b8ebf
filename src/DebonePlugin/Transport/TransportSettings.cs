namespace Resto.Front.Api.VELRERIA.DebonePlugin.Transport
{
    /// <summary>
    /// The values every transformation document carries besides the debone result itself.
    /// </summary>
    internal sealed class TransportSettings
    {
        public string OrganizationId { get; set; }
        public string StorageId { get; set; }
        public string DebonedChickenId { get; set; }
        public string DebonedChickenUomId { get; set; }
        /// <summary>Time of day, HH:mm:ss, at which the document is recorded on the result's day.</summary>
        public string SubstitutionRecordTime { get; set; }
    }
}
