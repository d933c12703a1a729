using System.Text.Json.Nodes;
using Garvora.Orders.Data;

namespace DravaTra.Money.FreePrice;

/// <summary>
/// Creates a menu item for an unknown barcode (<c>POST {ApiBase}/pos/catalog/barcodes/new-item</c>) on the
/// operator's ticket. Refusals come in the reply's <c>result</c> or as 401/403 (with <c>pin_required</c> a
/// manager's PIN helps), 404 (no such category) or 400/422; other failures throw.
/// </summary>
public sealed class PosBarcodeNewItemClient(MoneyPost post)
{
    public const string Path = "/pos/catalog/barcodes/new-item";

    public async Task<BarcodeNewItemOutcome> CreateAsync(JsonObject body, CancellationToken ct)
    {
        JsonNode? reply;
        try { reply = await post.PostAsync(Path, body, ct).ConfigureAwait(false); }
        catch (StaffApiException e) when (e.Status is 401 or 403)
        {
            return new BarcodeNewItemOutcome.Refused("denied", null, null, e.ErrorCode == "pin_required");
        }
        catch (StaffApiException e) when (e.Status is 404 or 400 or 422)
        {
            return new BarcodeNewItemOutcome.Refused(e.Status == 404 ? "category" : e.ErrorCode == "code" ? "code" : "invalid", null);
        }
        var result = (string?)reply?["result"];
        if (result == "created" && reply?["item"] is JsonObject item && (string?)item["id"] is { Length: > 0 } id)
            return new BarcodeNewItemOutcome.Created(new BarcodeNewItem(id, (string?)item["name"] ?? "",
                (double?)item["price"] ?? 0, (string?)item["itemType"]));
        return result switch
        {
            "taken" => new BarcodeNewItemOutcome.Refused("taken", (string?)reply!["ownerItemId"], (string?)reply["ownerName"]),
            "denied" or "forbidden" => new BarcodeNewItemOutcome.Refused("denied", null, null, (bool?)reply!["pin"] ?? false),
            "invalid" or "code" or "category" => new BarcodeNewItemOutcome.Refused(result, null),
            _ => new BarcodeNewItemOutcome.Refused("failed", null),
        };
    }
}
