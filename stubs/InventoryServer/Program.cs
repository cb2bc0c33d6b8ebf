// Stand-in for the inventory service the Debone plug-in sends to: a small working replacement with
// only the endpoints the plug-in calls. It hands out tokens to the client in appsettings.json, and
// keeps transformation documents in memory, printing each one created and each one posted.
// Start: dotnet run --project stubs/InventoryServer -- --urls http://127.0.0.1:5080
using System.Globalization;

var app = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();
var client = app.Configuration.GetSection("Client");
var tokens = new HashSet<string>();
var documents = new Dictionary<string, bool>();

bool Authorized(HttpRequest request)
{
    lock (tokens)
    {
        return tokens.Contains(request.Headers.Authorization.ToString().Replace("Bearer ", ""));
    }
}

app.MapPost("/api/v2/access_token", (TokenRequest request) =>
{
    if (request.ApiKey != client["ApiKey"] || request.AppId != client["AppId"] || request.ClientSecret != client["ClientSecret"])
    {
        return Results.Text("Wrong ApiKey, AppId or ClientSecret", statusCode: 401);
    }
    var token = Guid.NewGuid().ToString("N");
    lock (tokens)
    {
        tokens.Add(token);
    }
    return Results.Json(new { Token = token });
});

app.MapPost("/api/inventory/v1/transformation_document/create", (HttpRequest http, CreateDocumentRequest document) =>
{
    if (!Authorized(http))
    {
        return Results.Text("No valid token", statusCode: 401);
    }
    var error = document.Error();
    if (error != null)
    {
        return Results.BadRequest(error);
    }
    var id = Guid.NewGuid().ToString();
    lock (documents)
    {
        documents[id] = false;
    }
    var items = string.Join(", ", document.Items!.Select(x => $"{x.ProductId} x{x.Amount}"));
    Console.WriteLine($"Created document {id}: {document.DateTime}, organization {document.OrgId}, storage {document.StorageId}, " +
        $"used {items}, made {document.ResultAmount} of {document.ResultProductId} (unit {document.ResultUomId}), comment '{document.Comment}'");
    return Results.Json(new { DocumentId = id });
});

app.MapPost("/api/inventory/v1/transformation_document/post", (HttpRequest http, PostDocumentRequest request) =>
{
    if (!Authorized(http))
    {
        return Results.Text("No valid token", statusCode: 401);
    }
    lock (documents)
    {
        if (request.DocumentId == null || !documents.TryGetValue(request.DocumentId, out var posted))
        {
            return Results.NotFound("Unknown document " + request.DocumentId);
        }
        if (posted)
        {
            return Results.Conflict("Document " + request.DocumentId + " is already posted");
        }
        documents[request.DocumentId] = true;
    }
    Console.WriteLine($"Posted document {request.DocumentId}");
    return Results.Ok();
});

app.Run();

record TokenRequest(string? ApiKey, string? AppId, string? ClientSecret);

record PostDocumentRequest(string? DocumentId);

record DocumentItem(string? ProductId, decimal Amount);

record CreateDocumentRequest(string? OrgId, string? StorageId, string? DateTime, string? Comment, List<DocumentItem>? Items,
    string? ResultProductId, string? ResultUomId, decimal ResultAmount)
{
    /// <summary>What is wrong with the document, or null when it can be stored.</summary>
    public string? Error()
    {
        var guids = new[] { ("OrgId", OrgId), ("StorageId", StorageId), ("ResultProductId", ResultProductId), ("ResultUomId", ResultUomId) }
            .Concat((Items ?? new()).Select(x => ("item ProductId", x.ProductId)));
        foreach (var (name, value) in guids)
        {
            if (!Guid.TryParse(value, out _))
            {
                return $"{name} is not a GUID: '{value}'";
            }
        }
        if (!System.DateTime.TryParse(DateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
        {
            return $"DateTime is not a date and time: '{DateTime}'";
        }
        if (Items == null || Items.Count == 0)
        {
            return "The document has no items";
        }
        if (ResultAmount <= 0 || Items.Any(x => x.Amount <= 0))
        {
            return "Amounts must be positive";
        }
        return null;
    }
}
