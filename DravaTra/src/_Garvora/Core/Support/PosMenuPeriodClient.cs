/*
 * Previews, picks and reverts a manually chosen menu period for a location, turning each server
 * reply into a MenuPeriodOutcome. All three methods build the same base body and share CallAsync.
 * PickAsync also adds the chosen source id, the label and the name of whoever allowed the change.
 * Error codes on a 401/403 split into separate PIN outcomes. A 409 is read as a stale form.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Money;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Orders.Data;

namespace Garvora.Core.Support;

/// <summary>
/// Смена периода меню с кассы: предпоказ (<c>POST {ApiBase}/pos/menu-period/preview</c>), выбор периода
/// (<c>…/pick</c>) и возврат к расписанию (<c>…/revert</c>) от имени билета оператора. Права решает
/// сервер: 401/403 с кодом <c>pin_required</c>, <c>pin_rejected</c>, <c>pin_no_right</c> или без него;
/// 409 — форма устарела.
/// </summary>
public sealed class PosMenuPeriodClient(MoneyPost post)
{
    public const string PreviewPath = "/pos/menu-period/preview";
    public const string PickPath = "/pos/menu-period/pick";
    public const string RevertPath = "/pos/menu-period/revert";

    public Task<MenuPeriodOutcome> PreviewAsync(string ownerId, string locationId, string locale, string? ticket,
        CancellationToken ct) => CallAsync(PreviewPath, Body(ownerId, locationId, locale, ticket), ct);

    /// <summary>Переключиться на <paramref name="choice"/>; <paramref name="byName"/> — чей PIN разрешил.</summary>
    public Task<MenuPeriodOutcome> PickAsync(string ownerId, string locationId, string locale, MenuPeriodChoice choice,
        string? ticket, string? byName, CancellationToken ct)
    {
        var body = Body(ownerId, locationId, locale, ticket);
        body["sourceId"] = choice.SourceId;
        body["label"] = choice.Label;
        body["byName"] = byName;
        return CallAsync(PickPath, body, ct);
    }

    public Task<MenuPeriodOutcome> RevertAsync(string ownerId, string locationId, string locale, string? ticket,
        CancellationToken ct) => CallAsync(RevertPath, Body(ownerId, locationId, locale, ticket), ct);

    private static JsonObject Body(string ownerId, string locationId, string locale, string? ticket) =>
        new() { ["ownerId"] = ownerId, ["locationId"] = locationId, ["locale"] = locale, ["ticket"] = ticket };

    private async Task<MenuPeriodOutcome> CallAsync(string path, JsonObject body, CancellationToken ct)
    {
        try
        {
            var reply = await post.PostAsync(path, body, ct).ConfigureAwait(false);
            // Both form and saved read active through Active, so a missing or non-object value
            // means no manual period, that is, back on the schedule. A missing choices list gives
            // a form with no choices. Any other result, including a missing reply, gives Failed.
            return (string?)reply?["result"] switch
            {
                "form" => new MenuPeriodOutcome.Form(new MenuPeriodForm(Active(reply!["active"]),
                    reply["choices"]?.Deserialize<List<MenuPeriodChoice>>(GarvoraJson.Options) ?? [])),
                "saved" => new MenuPeriodOutcome.Saved(Active(reply!["active"])),
                "stale" => new MenuPeriodOutcome.Stale(),
                _ => new MenuPeriodOutcome.Failed(),
            };
        }
        catch (StaffApiException e) when (e.Status is 401 or 403)
        {
            // pin_required and pin_no_right make NeedsPin true, so the screen can ask for a PIN.
            // pin_rejected and any other code leave it false.
            return e.ErrorCode switch
            {
                "pin_required" => new MenuPeriodOutcome.PinRequired(),
                "pin_rejected" => new MenuPeriodOutcome.PinRejected(),
                "pin_no_right" => new MenuPeriodOutcome.PinNoRight(),
                _ => new MenuPeriodOutcome.Forbidden(),
            };
        }
        catch (StaffApiException e) when (e.Status == 409)
        {
            // A 409 gives the same Stale outcome as a stale result in the reply, so callers handle
            // both in one place.
            return new MenuPeriodOutcome.Stale();
        }
    }

    /// <summary>
    /// Anything but a JSON object, including JSON null or a missing property, gives null instead of
    /// a deserialization error.
    /// </summary>
    private static MenuPeriodOverride? Active(JsonNode? node) =>
        node is JsonObject ? node.Deserialize<MenuPeriodOverride>(GarvoraJson.Options) : null;
}
