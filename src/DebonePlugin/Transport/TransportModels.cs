using System.Collections.Generic;

namespace Resto.Front.Api.VELRERIA.DebonePlugin.Transport.TransportModels
{
    public class TokenRequest
    {
        public string ApiKey { get; set; }
        public string AppId { get; set; }
        public string ClientSecret { get; set; }
    }

    public class TokenResponse
    {
        public string Token { get; set; }
    }

    public class AllSubstitutionsRequest
    {
        public string OrgId { get; set; }
        public string From { get; set; }
        public string To { get; set; }
    }

    public class AllSubstitutionsDocumentResponse
    {
    }

    /// <summary>
    /// A transformation document: the whole products in Items are turned into ResultAmount of the
    /// result product, on the given storage at DateTime (yyyy-MM-ddTHH:mm:ss).
    /// </summary>
    public class CreateSubstitutionDocumentRequest
    {
        public string OrgId { get; set; }
        public string StorageId { get; set; }
        public string DateTime { get; set; }
        public string Comment { get; set; }
        public List<SubstitutionDocumentItem> Items { get; set; }
        public string ResultProductId { get; set; }
        public string ResultUomId { get; set; }
        public decimal ResultAmount { get; set; }
    }

    public class SubstitutionDocumentItem
    {
        public string ProductId { get; set; }
        public decimal Amount { get; set; }
    }

    public class CreateSubstitutionDocumentResponse
    {
        public string DocumentId { get; set; }
    }

    public class PostSubstitutionDocumentRequest
    {
        public string DocumentId { get; set; }
    }
}
