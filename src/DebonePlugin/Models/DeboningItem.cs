namespace Resto.Front.Api.VELRERIA.DebonePlugin.Models
{
    /// <summary>
    /// One whole product from the DeboningItems setting: its name, its product id and the kg of
    /// deboned meat one piece gives.
    /// </summary>
    public class DeboningItem
    {
        public string Name { get; set; }
        public string ProductId { get; set; }
        public decimal Coefficient { get; set; }
    }
}
