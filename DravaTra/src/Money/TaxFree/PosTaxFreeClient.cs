using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Json;
using Garvora.Orders.Data;

namespace DravaTra.Money.TaxFree;

/// <summary>
/// The tax-free API of the money service: the location's receipts with their marks
/// (<c>POST {ApiBase}/pos/tax-free/receipts</c>), and issuing and voiding a form (<c>…/issue</c>, <c>…/void</c>),
/// which answer with the receipt's new mark. A refusal throws <see cref="TaxFreeException"/> with the server's code.
/// </summary>
public sealed class PosTaxFreeClient(MoneyPost post)
{
    public const string ReceiptsPath = "/pos/tax-free/receipts";
    public const string IssuePath = "/pos/tax-free/issue";
    public const string VoidPath = "/pos/tax-free/void";

    /// <summary>The location's receipts, newest first, as the server keeps them.</summary>
    public async Task<IReadOnlyList<TaxFreeReceipt>> ReceiptsAsync(string locationId, CancellationToken ct)
    {
        var reply = await CallAsync(ReceiptsPath, new JsonObject { ["locationId"] = locationId }, ct).ConfigureAwait(false);
        return reply?["receipts"] is JsonArray list ? list.Deserialize<List<TaxFreeReceipt>>(GarvoraJson.Options) ?? [] : [];
    }

    public Task<TaxFreeMark> IssueAsync(JsonObject body, CancellationToken ct) => MarkAsync(IssuePath, body, ct);

    public Task<TaxFreeMark> VoidAsync(JsonObject body, CancellationToken ct) => MarkAsync(VoidPath, body, ct);

    private async Task<TaxFreeMark> MarkAsync(string path, JsonObject body, CancellationToken ct)
    {
        var reply = await CallAsync(path, body, ct).ConfigureAwait(false);
        return reply?["mark"]?.Deserialize<TaxFreeMark>(GarvoraJson.Options) ?? throw new TaxFreeException("failed");
    }

    private async Task<JsonNode?> CallAsync(string path, JsonObject body, CancellationToken ct)
    {
        try { return await post.PostAsync(path, body, ct).ConfigureAwait(false); }
        catch (StaffApiException e)
        {
            throw new TaxFreeException(e.ErrorCode ?? (e.Status is 401 or 403 ? "forbidden" : e.Status == 404 ? "receipt_not_found" : "failed"), e);
        }
    }
}
