using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Money;
using DravaTra.Money.Comp;
using DravaTra.Taking;
using Garvora.Core.Models;
using Garvora.Orders.Taking;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    private readonly ConcurrentQueue<JsonObject> _risk = new();
    private int _draining;

    // ── discounts ──

    /// <summary>
    /// Sets the order's manual discount (null takes it off). A percent over 100, an amount over the ticket, or a ticket
    /// without lines are refused. On an order that exists the discount is saved on the server first. Returns the
    /// refusal or failure text; null when applied.
    /// </summary>
    public async Task<string?> ApplyCheckDiscountAsync(PosCheckDiscountRule? rule, CancellationToken ct = default)
    {
        var t = Taking.Value;
        if (rule is not null)
        {
            if (t.CheckDiscountBase <= 0) return Words.DiscountNoLines(_locale);
            if (rule.Value <= 0 || rule.Type == PosCheckDiscountRule.Percent && rule.Value > 100
                || rule.Type == PosCheckDiscountRule.Amount && rule.Value > t.CheckDiscountBase)
                return Words.DiscountTooHigh(_locale);
        }
        if (t.TargetOrder is { } order && !t.DraftMode)
        {
            if (_services.Post is not { } post || _services.IsOnline?.Invoke() == false) return Words.Offline(_locale);
            try
            {
                await post.PostAsync("orders/discount", new JsonObject
                {
                    ["orderId"] = order.OrderId,
                    ["locationId"] = order.LocationId,
                    ["discount"] = rule is null ? null : RuleJson(rule),
                }, ct).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                Report(e, "order discount");
                return Words.SendFailed(_locale, e.Message);
            }
        }
        Update(s => s with { ManualDiscount = rule });
        return null;
    }

    /// <summary>
    /// Sets a line's comp or discount (<c>{type: percent|amount, value, reason}</c>; null takes it off). An unsent line
    /// changes on the ticket; a sent line is changed on the server first, online only. The approver, when one approved,
    /// is stamped on the discount.
    /// </summary>
    public async Task<CompResult> SetLineCompAsync(string lineId, JsonObject? rule, ReceiptApproval? approval = null, CancellationToken ct = default)
    {
        var t = Taking.Value;
        var unsent = t.Lines.FirstOrDefault(l => l.LineId == lineId && !l.KitchenLocked);
        var sent = unsent is null ? t.SentLines.FirstOrDefault(l => l.LineId == lineId) : null;
        if ((unsent ?? sent) is not { } line) return new CompResult(CompOutcome.Gone);
        var discount = rule?.DeepClone() as JsonObject;
        if (discount is not null)
        {
            var value = Num(discount["value"]);
            var type = discount["type"]?.GetValue<string>() ?? "amount";
            if (value is not > 0 || type is "percent" or "percentage" && value > 100 || type == "amount" && value > line.GrossTotal)
                return new CompResult(CompOutcome.Invalid);
            if (approval is not null)
            {
                discount["approvedBySub"] = approval.BySub;
                discount["approvedByName"] = approval.ByName;
                discount["approvalTicket"] = approval.Ticket;
            }
        }
        var done = discount is null ? CompOutcome.Uncomped : CompOutcome.Done;
        if (sent is not null)
        {
            if (t.UnsentCount > 0) return new CompResult(CompOutcome.UnsentFirst);
            if (_services.Post is not { } post || _services.IsOnline?.Invoke() == false) return new CompResult(CompOutcome.Offline);
            try
            {
                await post.PostAsync("orders/line-discount", new JsonObject
                {
                    ["orderId"] = t.TargetOrder?.OrderId,
                    ["lineId"] = lineId,
                    ["discount"] = discount?.DeepClone(),
                }, ct).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                Report(e, "line discount");
                return new CompResult(CompOutcome.Failed, e.Message);
            }
        }
        Update(s => s with
        {
            Lines = [.. s.Lines.Select(l => l.LineId == lineId ? l with { LineDiscount = discount } : l)],
        });
        return new CompResult(done);
    }

    // ── send, park, open, discard ──

    /// <summary>
    /// Sends the ticket: a new order with its lines, or the new lines as the next round of the order it adds to (a
    /// parked order goes whole, as a live order). The lines sent move to the sent lines and lock for the kitchen. Offline
    /// or refused, nothing moves and the ticket shows the error.
    /// </summary>
    public async Task<SubmitResult> SubmitTicketAsync(CancellationToken ct, bool tableSheetChecked = false, bool voidPromptsBindDraft = false)
    {
        var t = Taking.Value;
        if (!t.Active || t.Submitting || t.Location is null) return SubmitResult.None;
        if (t.UnsentCount == 0 && !(t.DraftMode && t.TargetOrder is not null))
        {
            Update(s => s with { Error = Words.NothingToSend(_locale) });
            return SubmitResult.None;
        }
        if (!t.DeliveryValid || AgeGateStops(t)) return SubmitResult.None;
        return await SendAsync(t, park: false, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Parks the ticket as a draft order (a bill not sent to the kitchen) and starts a new ticket; a parked order opened
    /// again is saved over. Returns the draft's order id.
    /// </summary>
    public async Task<SubmitResult> ParkTicketAsync(CancellationToken ct)
    {
        var t = Taking.Value;
        if (!t.Active || t.Submitting || t.Location is null || t.Lines.Count == 0 && t.SavedLines.Count == 0) return SubmitResult.None;
        var res = await SendAsync(t, park: true, ct).ConfigureAwait(false);
        if (res.OrderId is not null) StartNewOrder(t.Location.Id);
        return res;
    }

    /// <summary>
    /// Opens an existing order on the ticket to add to it: a parked order's lines come back editable, a live order's
    /// lines stand as sent. The lines are read from the server; the order stays open without them when it cannot answer.
    /// </summary>
    public void StartAddItems(OrderSummary order, string? tableId = null)
    {
        Update(t => t with
        {
            Active = true,
            Location = _options.LocationOf?.Invoke(order.LocationId)
                ?? (t.Location?.Id == order.LocationId ? t.Location : new LocationInfo { Id = order.LocationId }),
            View = ViewFor(order.LocationId) ?? t.View,
            TargetOrder = order,
            DraftMode = order.Status == "draft",
            Lines = [],
            SavedLines = [],
            TabName = order.TabName,
            SentTabName = order.TabName,
            OrderType = order.OrderType ?? t.OrderType,
            ScheduledFor = order.ScheduledFor,
            OrderTypeLocked = order.Status != "draft",
            Table = tableId is null ? null : t.AvailableTables.FirstOrDefault(c => c.Id == tableId),
            Error = null,
        });
        _ = LoadOrderLinesAsync(order);
    }

    /// <summary>Clears the unsent lines (and, on a new ticket, its discounts and notes); what was sent stays.</summary>
    public void DiscardTicket() => Update(t => t.Submitting ? t : t.TargetOrder is null
        ? t with { Lines = [], ManualDiscount = null, Coupon = null, OrderNotes = null, Customer = null, Error = null, Editing = null }
        : t with { Lines = [.. t.Lines.Where(l => l.KitchenLocked)], Error = null, Editing = null });

    /// <summary>Switches the ticket to delivery with the address given; false when the ticket cannot be a delivery.</summary>
    public bool StartDeliveryTicket(string? street = null, string? details = null)
    {
        var ok = false;
        Update(t =>
        {
            if (!t.Active || t.OrderTypeLocked || t.Location is null || !OrderTypeChoices(t.Location).Contains("delivery")) return t;
            ok = true;
            var address = string.Join(", ", new[] { street, details }.Where(s => !string.IsNullOrWhiteSpace(s)));
            return t with
            {
                IsDeliveryTicket = true,
                OrderType = "delivery",
                Table = null,
                Delivery = (t.Delivery ?? new TakingUi.DeliveryDraft(t.Customer?.Name ?? "", t.Customer?.Phone ?? "", "", null, null))
                    with { Address = address.Length > 0 ? address : t.Delivery?.Address ?? "" },
            };
        });
        return ok;
    }

    private async Task<SubmitResult> SendAsync(TakingUi t, bool park, CancellationToken ct)
    {
        if (_services.Post is not { } post || _services.IsOnline?.Invoke() == false)
        {
            Update(s => s with { Error = Words.Offline(_locale) });
            return SubmitResult.None;
        }
        Update(s => s with { Submitting = true, Error = null });
        // A parked bill's saved lines go with the new ones; a live bill parked keeps its sent lines, which stand in Lines.
        var lines = (t.DraftMode ? t.SavedLines.Concat(t.Lines) : park ? t.Lines : t.Lines.Where(l => !l.KitchenLocked)).ToList();
        var body = new JsonObject
        {
            ["locationId"] = t.Location!.Id,
            ["stationId"] = _services.StationId,
            ["status"] = park ? "draft" : null,
            ["orderType"] = t.OrderType,
            ["tableId"] = t.Table?.Id,
            ["guests"] = t.Guests,
            ["notes"] = t.OrderNotes,
            ["tabName"] = t.TabName,
            ["rush"] = t.KitchenRush,
            ["customer"] = t.Customer is { } c ? new JsonObject { ["phone"] = c.Phone, ["name"] = c.Name } : null,
            ["discount"] = t.ManualDiscount is { } r ? RuleJson(r) : null,
            ["staffSub"] = _operator?.Sub ?? _services.Staff?.Invoke()?.Sub,
            ["items"] = new JsonArray([.. lines.Select(LineJson)]),
            ["exchangeForReceiptId"] = t.ExchangeForReceiptId,
            ["coupon"] = t.Coupon?.Code,
            ["allergy"] = t.GuestAllergy is { } allergy ? ToJson(allergy) : null,
        };
        string path;
        if (t.TargetOrder is { } target)
        {
            body["orderId"] = target.OrderId;
            path = park ? "orders/draft" : "orders/round";
        }
        else
        {
            body["clientOrderId"] = Uuid7.Generate(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            path = park ? "orders/draft" : "orders";
        }
        JsonNode? reply;
        try
        {
            reply = await post.PostAsync(path, body, ct).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Report(e, "send ticket");
            Update(s => s with { Submitting = false, Error = Words.SendFailed(_locale, e.Message) });
            return SubmitResult.None;
        }
        catch (OperationCanceledException)
        {
            Update(s => s with { Submitting = false });
            throw;
        }
        var orderId = reply?["orderId"]?.GetValue<string>() ?? t.TargetOrder?.OrderId;
        if (orderId is null)
        {
            Update(s => s with { Submitting = false, Error = Words.SendFailed(_locale, "no order id") });
            return SubmitResult.None;
        }
        var number = reply?["orderNumber"] is JsonValue n && n.TryGetValue(out int num) ? num : t.TargetOrder?.OrderNumber ?? 0;
        if (t.TargetOrder is null) GuestLang.Adopt(orderId);
        var sentIds = lines.Select(l => l.LineId).ToHashSet(StringComparer.Ordinal);
        Update(s => s with
        {
            Submitting = false,
            TargetOrder = new OrderSummary
            {
                OrderId = orderId, OrderNumber = number, LocationId = t.Location.Id, OrderType = t.OrderType,
                Status = park ? "draft" : "open", TabName = t.TabName, TotalAmount = t.Total, Source = "pos",
            },
            DraftMode = park,
            SavedLines = park || t.DraftMode ? lines : [.. s.SavedLines, .. lines],
            Lines = park ? [.. s.Lines.Where(l => !sentIds.Contains(l.LineId))]
                : [.. (t.DraftMode ? t.SavedLines : []).Concat(s.Lines).Select(l => sentIds.Contains(l.LineId) ? l with { KitchenLocked = true, Id = l.LineId } : l)],
            SentNotes = s.OrderNotes,
            SentGuests = s.Guests,
            SentTabName = s.TabName,
            SentGuestAllergy = s.GuestAllergy,
            OrderTypeLocked = !park,
        });
        if (!park && Taking.Value.TargetOrder is { } sentTo)
            await SignalKitchenSent(t, sentTo, lines, t.TargetOrder is null || t.DraftMode).ConfigureAwait(false);
        return new SubmitResult(orderId, false);
    }

    private async Task LoadOrderLinesAsync(OrderSummary order)
    {
        if (_services.Post is not { } post || _services.IsOnline?.Invoke() == false) return;
        try
        {
            var reply = await post.PostAsync("orders/get", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId }).ConfigureAwait(false);
            var lines = (reply?["items"] as JsonArray ?? []).OfType<JsonObject>().Select(LineOf).ToList();
            Update(t => t.TargetOrder?.OrderId != order.OrderId ? t
                : t.DraftMode ? t with { SavedLines = lines }
                : t with { SavedLines = lines, Lines = [.. lines.Select(l => l with { KitchenLocked = true }), .. t.Lines.Where(l => !l.KitchenLocked)] });
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Report(e, "order lines");
        }
    }

    // ── risk journal ──

    /// <summary>
    /// Records a risk event (refund, manual discount, menu edit, reprint …) for the owner's risk journal. Events queue on
    /// the register and go to the server in order; one that fails stays for the next drain.
    /// </summary>
    public void RecordRisk(string type, string locationId, double amount, string detail, string? orderId = null, string? orderNumber = null,
        string? receiptId = null, ReceiptApproval? approval = null, double tipAmount = 0, string? paymentMethod = null, string? reference = null)
    {
        _risk.Enqueue(new JsonObject
        {
            ["opId"] = Uuid7.Generate(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()),
            ["type"] = type,
            ["locationId"] = locationId,
            ["amount"] = Math.Round(amount, 2),
            ["detail"] = detail,
            ["orderId"] = orderId,
            ["orderNumber"] = orderNumber,
            ["receiptId"] = receiptId,
            ["approvedBySub"] = approval?.BySub,
            ["approvedByName"] = approval?.ByName,
            ["tipAmount"] = tipAmount == 0 ? null : tipAmount,
            ["paymentMethod"] = paymentMethod,
            ["reference"] = reference,
            ["staffSub"] = _operator?.Sub ?? _services.Staff?.Invoke()?.Sub,
            ["stationId"] = _services.StationId,
            ["at"] = DateTimeOffset.UtcNow.ToString("o", CultureInfo.InvariantCulture),
        });
        KickRiskDrain();
    }

    /// <summary>Sends the queued risk events now (one drain at a time; offline it waits for the next kick).</summary>
    public void KickRiskDrain()
    {
        if (_services.Post is null || _services.IsOnline?.Invoke() == false || Interlocked.Exchange(ref _draining, 1) == 1) return;
        _ = DrainRiskAsync();
    }

    /// <summary>Sends queued risk events in order until the queue is empty or one fails.</summary>
    internal async Task DrainRiskAsync()
    {
        try
        {
            while (_risk.TryPeek(out var ev))
            {
                await _services.Post!.PostAsync("risk/events", ev.DeepClone()).ConfigureAwait(false);
                _risk.TryDequeue(out _);
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Report(e, "risk journal");
        }
        finally
        {
            Interlocked.Exchange(ref _draining, 0);
        }
    }

    // ── wire ──

    private static JsonObject RuleJson(PosCheckDiscountRule r) => new()
    {
        ["type"] = r.Type == PosCheckDiscountRule.Percent ? "percent" : "amount",
        ["value"] = r.Value,
        ["reason"] = r.Reason,
        ["approvedBySub"] = r.ApprovalBySub,
        ["approvedByName"] = r.ApprovedByName,
        ["approvalTicket"] = r.ApprovalTicket,
    };

    private static JsonObject LineJson(TicketLine l) => new()
    {
        ["lineId"] = l.LineId,
        ["itemId"] = l.ItemId,
        ["name"] = l.LineName ?? l.Name,
        ["quantity"] = l.Quantity,
        ["unitPrice"] = l.ItemPrice,
        ["options"] = l.OptionNames is { } o ? new JsonArray([.. o.Select(x => (JsonNode)JsonValue.Create(x)!)]) : null,
        ["combo"] = l.ComboSelections is { } c ? new JsonArray([.. c.Select(x => (JsonNode)JsonValue.Create(x)!)]) : null,
        ["note"] = l.Note,
        ["guestNo"] = l.GuestNo,
        ["course"] = l.Course,
        ["weighed"] = l.SoldByWeight,
        ["discount"] = l.LineDiscount?.DeepClone(),
        ["serial"] = l.SerialNumber,
        ["staffSub"] = l.ProviderSub,
    };

    private static TicketLine LineOf(JsonObject o) => new()
    {
        LineId = o["lineId"]?.GetValue<string>() ?? Guid.NewGuid().ToString("N"),
        Id = o["lineId"]?.GetValue<string>(),
        ItemId = o["itemId"]?.GetValue<string>() ?? "",
        Name = o["name"]?.GetValue<string>() ?? "",
        Quantity = Num(o["quantity"]) ?? 1,
        ItemPrice = Num(o["unitPrice"]) ?? 0,
        OptionNames = o["options"] is JsonArray a ? [.. a.Select(x => x?.GetValue<string>() ?? "")] : null,
        ComboSelections = o["combo"] is JsonArray c ? [.. c.Select(x => x?.GetValue<string>() ?? "")] : null,
        Note = o["note"]?.GetValue<string>(),
        GuestNo = o["guestNo"] is JsonValue g && g.TryGetValue(out int gn) ? gn : null,
        Course = o["course"] is JsonValue cv && cv.TryGetValue(out int cn) ? cn : null,
        SoldByWeight = o["weighed"] is JsonValue w && w.TryGetValue(out bool wb) && wb,
        Held = o["held"] is JsonValue h && h.TryGetValue(out bool hb) && hb,
        LineDiscount = o["discount"]?.DeepClone() as JsonObject,
        SerialNumber = Str(o["serial"]),
        ProviderSub = Str(o["staffSub"]),
        WorkflowStatus = Str(o["status"]),
    };
}
