/*
 * Fetches the current edit form for a menu item and saves an edit, turning each server reply into
 * an ItemEditOutcome. PreviewAsync and SaveAsync both build the common body with Body and send it
 * through CallAsync. SaveAsync first checks the name and price locally, then adds name, price and
 * resetPrice to the body. CallAsync reads that body again after the reply, to fill in a saved name
 * or price the server left out. A StaffApiException with 401/403 becomes Forbidden and one with
 * 404 becomes NotFound; other exceptions reach the caller.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Money;
using Garvora.Core.Json;
using Garvora.Orders.Data;

namespace Garvora.Core.Support;

/// <summary>
/// Правка позиции меню с кассы: предпоказ формы (<c>POST {ApiBase}/pos/catalog/items/edit/preview</c>) и
/// сохранение (<c>…/edit/save</c>) от имени билета оператора. Отказы по делу приходят в ответе
/// (<c>result</c>), нет права — статусом 401/403 (<c>pin_required</c> — поможет PIN), нет позиции — 404.
/// </summary>
public sealed class PosItemEditClient(MoneyPost post)
{
    public const string PreviewPath = "/pos/catalog/items/edit/preview";
    public const string SavePath = "/pos/catalog/items/edit/save";

    public Task<ItemEditOutcome> PreviewAsync(string ownerId, string locationId, string itemId, string locale,
        string? ticket, CancellationToken ct) =>
        CallAsync(PreviewPath, Body(ownerId, locationId, itemId, locale, ticket), ct);

    /// <summary>
    /// Сохранить правку. Пустое имя и цена, которая не читается как неотрицательное число (точка или
    /// запятая), отклоняются сразу, без запроса.
    /// </summary>
    public Task<ItemEditOutcome> SaveAsync(string ownerId, string locationId, string itemId, string locale,
        ItemEditDraft draft, string? ticket, CancellationToken ct)
    {
        // The name is trimmed first, so a name of only spaces is refused as empty-name without any
        // request.
        var name = draft.Name.Trim();
        if (name.Length == 0) return Task.FromResult<ItemEditOutcome>(new ItemEditOutcome.Refused("empty-name"));
        // ParsePrice turns a comma into a point and allows only digits and one decimal point. A
        // sign makes parsing fail, so a negative price is refused here. It rounds to two places
        // away from zero, so "12,345" becomes 12.345 and then 12.35. "1,234.5" becomes "1.234.5"
        // and is refused.
        if (ParsePrice(draft.PriceText) is not { } price)
            return Task.FromResult<ItemEditOutcome>(new ItemEditOutcome.Refused("bad-price"));
        var body = Body(ownerId, locationId, itemId, locale, ticket);
        body["name"] = name;
        body["price"] = price;
        body["resetPrice"] = draft.ResetPrice;
        return CallAsync(SavePath, body, ct);
    }

    /// <summary>Цена из поля ввода: неотрицательное число с точкой или запятой, до копеек; иначе null.</summary>
    public static double? ParsePrice(string? text) =>
        decimal.TryParse(text?.Trim().Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var v)
            ? (double)Math.Round(v, 2, MidpointRounding.AwayFromZero)
            : null;

    private static JsonObject Body(string ownerId, string locationId, string itemId, string locale, string? ticket) =>
        new() { ["ownerId"] = ownerId, ["locationId"] = locationId, ["itemId"] = itemId, ["locale"] = locale, ["ticket"] = ticket };

    private async Task<ItemEditOutcome> CallAsync(string path, JsonObject body, CancellationToken ct)
    {
        try
        {
            var reply = await post.PostAsync(path, body, ct).ConfigureAwait(false);
            return (string?)reply?["result"] switch
            {
                "form" when reply!["form"]?.Deserialize<ItemEditForm>(GarvoraJson.Options) is { } form => new ItemEditOutcome.Form(form),
                "saved" => new ItemEditOutcome.Saved((string?)reply!["name"] ?? (string)body["name"]!,
                    (double?)reply["price"] ?? (double)body["price"]!,
                    reply["changes"]?.AsArray().Select(c => (string?)c).OfType<string>().ToList() ?? []),
                "refused" => new ItemEditOutcome.Refused((string?)reply!["reason"] ?? "no-change"),
                "not_found" => new ItemEditOutcome.NotFound(),
                "forbidden" => new ItemEditOutcome.Forbidden((bool?)reply!["pin"] ?? false),
                _ => new ItemEditOutcome.Failed(),
            };
        }
        catch (StaffApiException e) when (e.Status is 401 or 403)
        {
            // Only the pin_required error code sets the PIN flag. Any other 401 or 403 is a plain
            // refusal.
            return new ItemEditOutcome.Forbidden(e.ErrorCode == "pin_required");
        }
        catch (StaffApiException e) when (e.Status == 404)
        {
            return new ItemEditOutcome.NotFound();
        }
    }
}
