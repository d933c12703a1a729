/*
 * Sends a bind or unbind request that links a barcode to one menu item and turns the server's
 * reply into a BarcodeBindOutcome. Both public methods go through CallAsync and differ only in the
 * path. Refusals are read from the reply's result field. A StaffApiException with status 401/403
 * becomes Forbidden, and one with 404 becomes ItemNotFound. Any other exception goes on to the
 * caller.
 */
using System.Text.Json.Nodes;
using DravaTra.Money;
using Garvora.Orders.Data;

namespace Garvora.Core.Support;

/// <summary>
/// Привязка штрихкода к позиции меню на сервере (<c>POST {ApiBase}/pos/catalog/barcodes/bind</c> и
/// <c>…/unbind</c>) от имени билета оператора. Отказы по делу приходят в ответе (<c>result</c>),
/// нет права — статусом 401/403 (<c>pin_required</c> — поможет PIN), нет позиции — 404.
/// Прочие сбои (сеть, 5xx) уходят исключением.
/// </summary>
public sealed class PosBarcodeBindClient(MoneyPost post)
{
    public const string BindPath = "/pos/catalog/barcodes/bind";
    public const string UnbindPath = "/pos/catalog/barcodes/unbind";

    public Task<BarcodeBindOutcome> BindAsync(string ownerId, string locationId, string itemId, string code,
        string? ticket, CancellationToken ct) => CallAsync(BindPath, ownerId, locationId, itemId, code, ticket, ct);

    public Task<BarcodeBindOutcome> UnbindAsync(string ownerId, string locationId, string itemId, string code,
        string? ticket, CancellationToken ct) => CallAsync(UnbindPath, ownerId, locationId, itemId, code, ticket, ct);

    private async Task<BarcodeBindOutcome> CallAsync(string path, string ownerId, string locationId, string itemId,
        string code, string? ticket, CancellationToken ct)
    {
        // The code is trimmed, so " 4601234 " and "4601234" bind the same. A null ticket stays in
        // the body as a JSON null.
        var body = new JsonObject
        {
            ["ownerId"] = ownerId, ["locationId"] = locationId, ["itemId"] = itemId, ["code"] = code.Trim(),
            ["ticket"] = ticket,
        };
        try
        {
            var reply = await post.PostAsync(path, body, ct).ConfigureAwait(false);
            // A missing reply, a missing result or an unknown result all fall to Failed. For
            // taken, a missing ownerItemId becomes an empty string. For forbidden, a missing pin
            // flag means a PIN will not help.
            return (string?)reply?["result"] switch
            {
                "done" => new BarcodeBindOutcome.Done(),
                "taken" => new BarcodeBindOutcome.Taken((string?)reply!["ownerItemId"] ?? "", (string?)reply["ownerName"]),
                "variants" => new BarcodeBindOutcome.Variants(),
                "not_bindable" => new BarcodeBindOutcome.NotBindable(),
                "item_not_found" => new BarcodeBindOutcome.ItemNotFound(),
                "forbidden" => new BarcodeBindOutcome.Forbidden((bool?)reply!["pin"] ?? false),
                _ => new BarcodeBindOutcome.Failed(),
            };
        }
        catch (StaffApiException e) when (e.Status is 401 or 403)
        {
            // Only the pin_required error code sets the PIN flag. Any other 401 or 403 is a plain
            // refusal.
            return new BarcodeBindOutcome.Forbidden(e.ErrorCode == "pin_required");
        }
        catch (StaffApiException e) when (e.Status == 404)
        {
            return new BarcodeBindOutcome.ItemNotFound();
        }
    }
}
