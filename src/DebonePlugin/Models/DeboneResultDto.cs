using System.Collections.Generic;

namespace Resto.Front.Api.VELRERIA.DebonePlugin.Models
{
    /// <summary>
    /// One debone to send: the day as yyyy-MM-dd, who deboned, the deboned meat in kg and the
    /// whole products used. DocumentId is set once the transformation document is created.
    /// </summary>
    public class DeboneResultDto
    {
        public string Id { get; set; }
        public string Date { get; set; }
        public string UserName { get; set; }
        public decimal Amount { get; set; }
        public List<DeboneResultItemDto> Items { get; set; }
        public string DocumentId { get; set; }
    }

    public class DeboneResultItemDto
    {
        public string ProductId { get; set; }
        public int Amount { get; set; }
    }
}
