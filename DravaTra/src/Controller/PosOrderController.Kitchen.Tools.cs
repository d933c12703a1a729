using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.OrderKitchen;
using DravaTra.OrderLifecycle;
using DravaTra.Scan;
using DravaTra.Taking;
using DravaTra.Taking.LineStaff;
using Garvora.Core.Models;
using Garvora.Device;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using Garvora.UI.Input;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    // ── repeating what was sent ──

    /// <summary>
    /// The last round the kitchen got for the ticket's order, ready to send again: the lines copied, and those left out
    /// (weighed, marked, or no longer on the menu). Nothing sent yet, or nothing left to copy, has no plan.
    /// </summary>
    public async Task<PosRepeatRound.State> RepeatRoundStateAsync(CancellationToken ct)
    {
        var t = Taking.Value;
        IReadOnlyList<TicketLine> round = t.SentLines;
        if (t.TargetOrder is { } order && Online)
            try
            {
                var reply = await CallAsync("orders/get", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId }, ct).ConfigureAwait(false);
                var items = (reply["items"] as JsonArray ?? []).OfType<JsonObject>().ToList();
                var last = items.Select(i => DravaTra.Catalog.ViewJson.Int(i["round"]) ?? 0).DefaultIfEmpty(0).Max();
                if (items.Count > 0) round = [.. items.Where(i => (DravaTra.Catalog.ViewJson.Int(i["round"]) ?? 0) == last).Select(LineOf)];
            }
            catch (Exception e) when (e is not OperationCanceledException) { Report(e, "repeat round"); }
        round = [.. round.Where(l => l.Quantity > 0 && !l.IsCompanion && l.WorkflowStatus is not ("cancelled" or "rejected"))];
        if (round.Count == 0) return new PosRepeatRound.State(PosRepeatRound.StateKind.NothingSent, null);
        var copy = new List<TicketLine>();
        var skipped = new List<PosRepeatRound.Skipped>();
        foreach (var line in round)
        {
            if (line.SoldByWeight) skipped.Add(new(line, PosRepeatRound.SkipReason.Weight));
            else if (line.SerialNumber is not null) skipped.Add(new(line, PosRepeatRound.SkipReason.Mark));
            else if (MenuItem(line.ItemId) is not { } item || item.Stoplist) skipped.Add(new(line, PosRepeatRound.SkipReason.Variant));
            else copy.Add(line);
        }
        return copy.Count == 0
            ? new PosRepeatRound.State(PosRepeatRound.StateKind.NothingToCopy, null)
            : new PosRepeatRound.State(PosRepeatRound.StateKind.Ready, new PosRepeatRound.Plan(copy, skipped));
    }

    /// <summary>Adds the plan's lines again as new lines (for the same guests and courses); returns how many were added.</summary>
    public int ApplyRepeatRound(PosRepeatRound.Plan plan)
    {
        var added = 0;
        foreach (var line in plan.Copy)
            if (Place(Fresh(line), true) is not null) added++;
        return added;
    }

    /// <summary>Adds one more of the line; why not when it cannot be repeated (null: added).</summary>
    public RepeatLineBlock? RepeatLine(string? lineId)
    {
        var t = Taking.Value;
        if (t.Submitting) return RepeatLineBlock.Busy;
        if (t.AllLines.FirstOrDefault(l => l.LineId == lineId) is not { } line) return RepeatLineBlock.NoLine;
        if (line.SoldByWeight) return RepeatLineBlock.Weight;
        if (line.SerialNumber is not null) return RepeatLineBlock.Mark;
        if (MenuItem(line.ItemId) is not { Stoplist: false }) return RepeatLineBlock.Unavailable;
        if (t.Lines.Any(l => l.LineId == lineId) && !line.KitchenLocked) { ChangeUnsentQty(line.LineId, 1); return null; }
        return Place(Fresh(line) with { Quantity = 1 }, true) is null ? RepeatLineBlock.Unavailable : null;
    }

    private TicketLine Fresh(TicketLine line) => line with
    {
        LineId = NewLineId(), KitchenLocked = false, SerialNumber = null, LineDiscount = null, WorkflowStatus = null, Held = false,
        Item = line.Item ?? MenuItem(line.ItemId),
    };

    // ── kitchen messages, courses, line workflow ──

    /// <summary>The messages the register sent the kitchen about the ticket's order, with when they were read.</summary>
    public async Task<IReadOnlyList<PosKitchenMsg>> KitchenMsgsAsync(CancellationToken ct)
    {
        if (Taking.Value.TargetOrder is not { } order || !Online) return [];
        var reply = await Api.PostAsync("kitchen/messages", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId }, ct).ConfigureAwait(false);
        return [.. ((reply?["messages"] ?? reply) as JsonArray ?? []).OfType<JsonObject>().Select(KitchenMsgOf).OfType<PosKitchenMsg>()];
    }

    /// <summary>Sends the kitchen a message about the ticket's order; the message as stored, null when it was not sent.</summary>
    public async Task<PosKitchenMsg?> SendKitchenMsgAsync(string text, CancellationToken ct)
    {
        var body = text.Trim();
        if (body.Length == 0 || body.Length > 280 || Taking.Value.TargetOrder is not { } order || !Online) return null;
        try
        {
            var reply = await CallAsync("kitchen/messages/send", new JsonObject
            {
                ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["text"] = body, ["byName"] = Actor().Name, ["stationId"] = _services.StationId,
            }, ct).ConfigureAwait(false);
            return KitchenMsgOf(reply["message"] as JsonObject ?? reply) ?? new PosKitchenMsg(Uuid7.Generate(NowMs()), body, NowIso(), Actor().Name, null, null);
        }
        catch (Exception e) when (e is not OperationCanceledException) { Report(e, "kitchen message"); return null; }
    }

    private static PosKitchenMsg? KitchenMsgOf(JsonObject o) => Str(o["id"]) is { } id
        ? new PosKitchenMsg(id, Str(o["text"]) ?? "", Str(o["at"]) ?? "", Str(o["byName"]), Str(o["readAt"]), Str(o["readBy"]))
        : null;

    /// <summary>Tells the kitchen to fire the next held course; the kitchen's answer, null without an order.</summary>
    public async Task<SignalResult?> FireCourseAsync(PosFireCourse.Step step, CancellationToken ct)
    {
        if (Taking.Value.TargetOrder is not { } order) return null;
        if (!Online) return new SignalResult(false, "offline", null, Words.Offline(_locale));
        try
        {
            var reply = await CallAsync("orders/fire-course", new JsonObject
            {
                ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["course"] = step.Course,
                ["lineIds"] = new JsonArray([.. step.LineIds.Select(id => (JsonNode)JsonValue.Create(id)!)]),
            }, ct).ConfigureAwait(false);
            if (Str(reply["error"]) is { Length: > 0 } error) return new SignalResult(false, "refused", null, error);
            var fired = step.LineIds.ToHashSet(StringComparer.Ordinal);
            TicketLine Fire(TicketLine l) => fired.Contains(l.LineId) ? l with { Held = false } : l;
            Update(t => t with { Lines = [.. t.Lines.Select(Fire)], SavedLines = [.. t.SavedLines.Select(Fire)] });
            // A parked bill is not at the kitchen: its fired lines go with it when it is sent.
            if (!Taking.Value.DraftMode) await SignalKitchenSent(Taking.Value, order, [.. PosFireCourse.OrderLines(Taking.Value)
                .Where(l => fired.Contains(l.LineId))], created: false).ConfigureAwait(false);
            return new SignalResult(true, "delivered", Str(reply["commandId"]), null, DateTimeOffset.UtcNow);
        }
        catch (Exception e) when (e is not OperationCanceledException) { return new SignalResult(false, "failed", null, e.Message); }
    }

    /// <summary>Sends one unsent line of an order to the kitchen ahead of the rest (it starts cooking now); false when it could not.</summary>
    public async Task<bool> PrepAheadLineAsync(string lineId)
    {
        var t = Taking.Value;
        if (t.TargetOrder is not { } order || t.DraftMode || t.Lines.FirstOrDefault(l => l.LineId == lineId) is not { KitchenLocked: false } line || !Online) return false;
        try
        {
            await CallAsync("orders/round", new JsonObject
            {
                ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["stationId"] = _services.StationId, ["prepAhead"] = true,
                ["items"] = new JsonArray(LineJson(line)), ["staffSub"] = Actor().Sub,
            }, _life.Token).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException) { Report(e, "prep ahead"); return false; }
        Update(s => s with { Lines = [.. s.Lines.Select(l => l.LineId == lineId ? l with { KitchenLocked = true, Id = l.LineId } : l)] });
        await SignalKitchenSent(t, order, [line], created: false).ConfigureAwait(false);
        return true;
    }

    /// <summary>Moves a sent line to another workflow state (<paramref name="to"/>: <c>ready</c>, <c>served</c>, <c>cancelled</c> …); false when refused.</summary>
    public async Task<bool> TransitionLineAsync(string lineId, string to)
    {
        if (Taking.Value.TargetOrder is not { } order || Taking.Value.SentLines.All(l => l.LineId != lineId) || !Online) return false;
        try
        {
            var reply = await CallAsync("orders/line-status", new JsonObject
            {
                ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["lineId"] = lineId, ["status"] = to, ["staff"] = ActorJson(),
            }, _life.Token).ConfigureAwait(false);
            if (Str(reply["error"]) is not null) return false;
        }
        catch (Exception e) when (e is not OperationCanceledException) { Report(e, "line status"); return false; }
        Update(s => s with { Lines = [.. s.Lines.Select(l => l.LineId == lineId ? l with { WorkflowStatus = to } : l)] });
        return true;
    }

    /// <summary>Changes a line's size (variant) to the picked one: its price and label; a sent line on the server first.</summary>
    public async Task<LineEditResult> ChangeLineSkuAsync(string lineId, PosSkuChoice choice, CancellationToken ct)
    {
        TicketLine Changed(TicketLine l)
        {
            var names = (l.OptionNames ?? []).ToList();
            var group = l.Item?.VariantGroups.FirstOrDefault();
            var old = group?.Variants.Select(v => v.Name).FirstOrDefault(n => names.Contains(n));
            if (old is not null) names[names.IndexOf(old)] = choice.Label;
            else if (choice.Label.Length > 0) names.Insert(0, choice.Label);
            return l with { ItemPrice = Math.Round(choice.Price, 2, MidpointRounding.AwayFromZero), OptionNames = names.Count > 0 ? names : null };
        }
        var t = Taking.Value;
        if (t.Lines.FirstOrDefault(l => l.LineId == lineId) is { KitchenLocked: false })
        {
            Update(s => s with { Lines = [.. s.Lines.Select(l => l.LineId == lineId ? Changed(l) : l)] });
            return new LineEditResult(LineEditOutcome.Ok);
        }
        if (t.SentLines.All(l => l.LineId != lineId) || t.TargetOrder is not { } order) return new LineEditResult(LineEditOutcome.Failed, "gone");
        if (!Online) return new LineEditResult(LineEditOutcome.NeedsNetwork);
        try
        {
            await CallAsync("orders/line-sku", new JsonObject
            {
                ["orderId"] = order.OrderId, ["lineId"] = lineId, ["variantId"] = choice.VariantId, ["unitPrice"] = choice.Price,
            }, ct).ConfigureAwait(false);
        }
        catch (Garvora.Orders.Data.StaffApiException e) when (e.Status is >= 400 and < 500) { return new LineEditResult(LineEditOutcome.Rejected, e.ErrorCode); }
        catch (Exception e) when (e is not OperationCanceledException) { return new LineEditResult(LineEditOutcome.Failed, e.Message); }
        Update(s => s with { Lines = [.. s.Lines.Select(l => l.LineId == lineId ? Changed(l) : l)] });
        return new LineEditResult(LineEditOutcome.Ok);
    }

    // ── who serves a line ──

    /// <summary>The menu's type of the line's item (<c>service</c>, <c>dish</c> …); null when unknown.</summary>
    public string? LineItemType(TicketLine line) => line.Item?.ItemType ?? MenuItem(line.ItemId)?.ItemType;

    /// <summary>The ticket's lines a staff member can be assigned to (sent and new).</summary>
    public IReadOnlyList<TicketLine> LineStaffLines() => [.. Taking.Value.AllLines.Where(PosLineStaff.IsActive)];

    /// <summary>Whether the ticket's order is partly paid already (then its lines keep who served them).</summary>
    public async Task<bool> LineStaffPartlyPaidAsync(CancellationToken ct)
    {
        if (Taking.Value.TargetOrder is not { } order || !Online) return false;
        try
        {
            var state = await CallAsync("orders/pay-state", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId }, ct).ConfigureAwait(false);
            return (Num(state["paidMinor"]) ?? 0) > 0;
        }
        catch (Exception e) when (e is not OperationCanceledException) { Report(e, "pay state"); return false; }
    }

    /// <summary>Assigns (or, with null, clears) the staff member who serves the lines; sent lines change on the server, refused once the order is paid.</summary>
    public async Task<LineStaffApplyResult> ApplyLineStaffAsync(IReadOnlySet<string> lineIds, string? staffSub, CancellationToken ct)
    {
        var t = Taking.Value;
        var sent = t.SentLines.Where(l => lineIds.Contains(l.LineId)).Select(l => l.LineId).ToList();
        if (sent.Count > 0 && t.TargetOrder is { } order)
        {
            if (order.PaymentStatus is "paid" or "completed") return LineStaffApplyResult.Paid;
            if (!Online) return LineStaffApplyResult.Failed;
            try
            {
                var reply = await CallAsync("orders/line-staff", new JsonObject
                {
                    ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["staffSub"] = staffSub,
                    ["lineIds"] = new JsonArray([.. sent.Select(id => (JsonNode)JsonValue.Create(id)!)]),
                }, ct).ConfigureAwait(false);
                if (Str(reply["error"]) is "paid") return LineStaffApplyResult.Paid;
                if (Str(reply["error"]) is not null) return LineStaffApplyResult.Failed;
            }
            catch (Garvora.Orders.Data.StaffApiException e) when (e.ErrorCode is "paid") { return LineStaffApplyResult.Paid; }
            catch (Exception e) when (e is not OperationCanceledException) { Report(e, "line staff"); return LineStaffApplyResult.Failed; }
        }
        Update(s => s with
        {
            Lines = [.. s.Lines.Select(l => lineIds.Contains(l.LineId) ? l with { ProviderSub = staffSub } : l)],
        });
        return LineStaffApplyResult.Ok;
    }

    // ── delivery, combos, quick tiles ──

    /// <summary>
    /// Quotes delivery to the typed address: the address is looked up (<paramref name="geocode"/>), then the location's
    /// zones give the fee, time and rules; the fee for the cart follows. An address the lookup misses is marked.
    /// </summary>
    public async Task QuoteDeliveryAsync(Func<string, CancellationToken, Task<string>> geocode, CancellationToken ct)
    {
        if (Taking.Value is not { IsDeliveryTicket: true, Delivery: { Address.Length: > 0 } draft, Location: { } loc }) return;
        Update(t => t.Delivery is { } d ? t with { Delivery = d with { Geocoding = true, GeocodeMissed = false } } : t);
        TakingUi.DeliveryQuoteInfo? quote = null;
        var missed = false;
        try
        {
            var hit = JsonNode.Parse(await geocode(draft.Address, ct).ConfigureAwait(false));
            var first = hit as JsonObject ?? (hit as JsonArray)?.OfType<JsonObject>().FirstOrDefault() ?? (hit?["results"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault();
            if (first is null || Num(first["lat"]) is not { } lat || (Num(first["lng"]) ?? Num(first["lon"])) is not { } lng) missed = true;
            else
            {
                var reply = await CallAsync("delivery/quote", new JsonObject
                {
                    ["locationId"] = loc.Id, ["lat"] = lat, ["lng"] = lng, ["address"] = draft.Address, ["subtotal"] = Taking.Value.Subtotal,
                }, ct).ConfigureAwait(false);
                quote = new TakingUi.DeliveryQuoteInfo(Str(reply["zoneLabel"]), Num(reply["distanceKm"]), DravaTra.Catalog.ViewJson.Int(reply["etaMinutes"]),
                    Num(reply["fee"]) ?? 0, Num(reply["minOrder"]), Num(reply["freeFrom"]), Flag(reply["outsideZone"]));
            }
        }
        catch (Exception e) when (e is not OperationCanceledException) { Report(e, "delivery quote"); missed = quote is null; }
        finally
        {
            Update(t => t.Delivery is not { } d ? t : Fees(t with
            {
                Delivery = d with { Geocoding = false, GeocodeMissed = missed },
                DeliveryQuote = quote ?? t.DeliveryQuote,
                DeliveryStale = quote is null && t.DeliveryStale,
            }));
        }
    }

    /// <summary>Why a combo slot's item cannot be picked now (gone from the menu, stopped, alcohol outside its hours); null when it can.</summary>
    public Task<Func<string, PosComboBlock?>> ComboBlocksAsync()
    {
        var t = Taking.Value;
        var ru = RuMarking.IsRuMarkingCountry(t.Location?.Country);
        var hour = DateTime.Now.Hour;
        Func<string, PosComboBlock?> blocked = itemId =>
            MenuItem(itemId) is not { } item ? PosComboBlock.Missing
            : item.Stoplist || item.Status is "hidden" or "archived" || Taking.Value.OffSchedule(item) ? PosComboBlock.Unavailable
            : ru && item.ItemType is "alcohol" or "beer" or "spirits" && (hour < 8 || hour >= 23) ? PosComboBlock.RuAlcohol
            : null;
        return Task.FromResult(blocked);
    }

    /// <summary>
    /// A quick tile tapped (<paramref name="quantity"/> overrides its own): the item goes on the ticket with the tile's
    /// choices; a combo waits for its picks; a tile without choices for an item that needs them opens the options. Null
    /// when the tile or its item is gone.
    /// </summary>
    public Task<PosQuickTileTap?> ApplyQuickTileAsync(string tileId, int? quantity = null)
    {
        var t = Taking.Value;
        if (!t.View.QuickTiles.TryGetValue(tileId, out var tile) || MenuItem(tile.ItemId) is not { } item) return Task.FromResult<PosQuickTileTap?>(null);
        var qty = Math.Max(1, quantity ?? tile.Quantity);
        if (IsCombo(item))
            return Task.FromResult<PosQuickTileTap?>(new(PosQuickTileAction.PickCombo, item, false, null,
                tile.Variants.Count > 0 ? [.. tile.Variants.Select(kv => new OrderComboSelection(kv.Key, kv.Value))] : null, qty));
        var plain = tile.Variants.Count == 0 && tile.Addons.Count == 0 && tile.Modifiers.Count == 0 && NeedsChoices(item);
        if (plain) return Task.FromResult<PosQuickTileTap?>(new(PosQuickTileAction.Added, item, true, null, null, qty));
        var id = AddLine(item, tile.Variants, tile.Addons, qty, false, null, false, null, tile.Modifiers);
        return Task.FromResult<PosQuickTileTap?>(new(PosQuickTileAction.Added, item, false, id is null ? Taking.Value.Error : null, null, qty));
    }

    /// <summary>Counts changes of what item cards show (the product catalogue read again): screens watching it redraw.</summary>
    public StateCell<int> ItemCardsRev { get; } = new(0);
}

/// <summary>Why a line cannot be repeated.</summary>
public enum RepeatLineBlock
{
    NoLine,
    Busy,
    Weight,
    Mark,
    Unavailable,
}

/// <summary>
/// What a quick tile tap did: the item added (or its options to open, for a plain tile), a combo waiting for its picks
/// (with the tile's previous picks), the message when the add was refused, and the quantity.
/// </summary>
public sealed record PosQuickTileTap(PosQuickTileAction Action, CdnMenuItem? Item, bool Plain, string? Message,
    IReadOnlyList<OrderComboSelection>? Previous, double Quantity);
