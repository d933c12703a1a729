using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.OrderLifecycle;
using Garvora.Core.Models;
using Garvora.Orders.Data;
using Garvora.Orders.Taking;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    /// <summary>The gate a void of sent lines passes (the void sheet, then a manager when the policy asks); null: stopped.</summary>
    public Func<VoidAsk, Task<VoidVerdict?>>? VoidGate { get; set; }

    /// <summary>The acting person's permissions as voids and moves check them (read at each check).</summary>
    public Func<RolePermissions>? VoidPermissions { get; set; }

    /// <summary>The acting person may void without a manager now.</summary>
    public bool CanVoidNow => VoidPermissions?.Invoke().CanVoid ?? false;

    // ── voids of sent lines ──

    /// <summary>
    /// Voids <paramref name="qty"/> of a line the kitchen already has: the location's void policy asks through the gate
    /// (a reason, waste or return, a manager when the person may not void), then the server takes the void. The line
    /// shrinks or goes on the ticket; a refusal puts the reason on the ticket.
    /// </summary>
    private async Task VoidSentAsync(TicketLine line, double qty)
    {
        if (Taking.Value is not { TargetOrder: { } order, DraftMode: false } || qty <= 0) return;
        var policy = _services.VoidPolicyOf?.Invoke(order.LocationId) ?? VoidPolicy.None;
        if (!CanVoidNow) policy = policy with { NeedsApproval = true };
        var verdict = VoidGate is { } gate ? await gate(new VoidAsk([line.Name], policy)).ConfigureAwait(false)
            : policy.NeedsApproval ? null : new VoidVerdict(null, null, null);
        if (verdict is null) return;
        if (!Online)
        {
            Update(t => t with { Error = Words.Offline(_locale) });
            return;
        }
        qty = Math.Min(qty, line.Quantity);
        try
        {
            await CallAsync("orders/void-lines", new JsonObject
            {
                ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["reason"] = verdict.Reason,
                ["disposition"] = verdict.Disposition?.ToString().ToLowerInvariant(), ["approval"] = ApprovalJson(verdict.Approval),
                ["lines"] = new JsonArray(new JsonObject { ["lineId"] = line.LineId, ["quantity"] = qty }), ["staff"] = ActorJson(),
            }, _life.Token).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Report(e, "void");
            Update(t => t with { Error = Words.SendFailed(_locale, e.Message) });
            return;
        }
        Update(t => t with
        {
            Lines = [.. t.Lines.Select(l => l.LineId != line.LineId ? l : l with { Quantity = Math.Round(l.Quantity - qty, 3) }).Where(l => l.Quantity > 0)],
            SavedLines = [.. t.SavedLines.Select(l => l.LineId != line.LineId ? l : l with { Quantity = Math.Round(l.Quantity - qty, 3) }).Where(l => l.Quantity > 0)],
            Error = null,
        });
        await SignalKitchenVoid(order, line, Math.Round(line.Quantity - qty, 3)).ConfigureAwait(false);
        RecordRisk("line_void", order.LocationId, Math.Round(line.ItemPrice * qty, 2), line.Name + (verdict.Reason is { } r ? " · " + r : ""),
            order.OrderId, order.OrderNumber.ToString(CultureInfo.InvariantCulture), approval: verdict.Approval);
    }

    // ── the order as a whole ──

    /// <summary>Cancels the ticket's order with the reason (and the manager's approval when one was asked); online only.</summary>
    public Task<LifecycleResult> CancelTicketOrderAsync(string reason, ReceiptApproval? approval, CancellationToken ct = default)
    {
        if (Taking.Value.TargetOrder is not { } order) return Task.FromResult(new LifecycleResult(LifecycleOutcome.Rejected, "no order"));
        if (PosOrderLifecycle.NormalizeReason(reason) is not { } why) return Task.FromResult(new LifecycleResult(LifecycleOutcome.Rejected, "reason"));
        return LifecycleCallAsync("orders/cancel", order, new JsonObject { ["reason"] = why, ["approval"] = ApprovalJson(approval) }, ct,
            () =>
            {
                RecordRisk("order_cancel", order.LocationId, Taking.Value.Total, why, order.OrderId,
                    order.OrderNumber.ToString(CultureInfo.InvariantCulture), approval: approval);
                _ = SignalKitchenCancel(order);
            });
    }

    /// <summary>Closes the ticket's order without a payment (nothing is due, or it was comped); online only.</summary>
    public Task<LifecycleResult> CompleteNoPaymentAsync(CancellationToken ct = default)
    {
        if (Taking.Value.TargetOrder is not { } order) return Task.FromResult(new LifecycleResult(LifecycleOutcome.Rejected, "no order"));
        if (Taking.Value.UnsentCount > 0) return Task.FromResult(new LifecycleResult(LifecycleOutcome.Rejected, Words.NothingToSend(_locale)));
        var total = Taking.Value.Total;
        return LifecycleCallAsync("orders/complete", order, new JsonObject { ["noPayment"] = true, ["total"] = total }, ct,
            () => { if (total > 0) RecordRisk("order_close_unpaid", order.LocationId, total, "", order.OrderId, order.OrderNumber.ToString(CultureInfo.InvariantCulture)); });
    }

    /// <summary>Closed orders of the ticket's location that may be reopened, newest first (at most <paramref name="max"/>).</summary>
    public IReadOnlyList<OrderSummary> ReopenCandidates(int max)
    {
        var loc = Taking.Value.Location?.Id ?? _services.HomeLocationId?.Invoke();
        return _services.Orders is not { } feed ? []
            : [.. feed.Orders.Where(o => (loc is null || o.LocationId == loc) && PosOrderLifecycle.IsClosed(o.Status))
                .OrderByDescending(o => o.UpdatedAt ?? o.CreatedAt ?? "", StringComparer.Ordinal).Take(Math.Max(0, max))];
    }

    /// <summary>
    /// What reopening a closed order takes: what was paid already and whether a manager must approve. Offline it needs
    /// the network; a paid order the location may not reopen is blocked.
    /// </summary>
    public async Task<(LifecycleResult Result, ReopenPlan? Plan)> PlanReopenAsync(OrderSummary order, CancellationToken ct = default)
    {
        if (!Online) return (new LifecycleResult(LifecycleOutcome.NeedsNetwork), null);
        try
        {
            var reply = await CallAsync("orders/reopen-plan", new JsonObject { ["orderId"] = order.OrderId, ["locationId"] = order.LocationId }, ct)
                .ConfigureAwait(false);
            if (Str(reply["blocked"]) is "paid") return (new LifecycleResult(LifecycleOutcome.ReopenPaidBlocked), null);
            if (Str(reply["error"]) is { Length: > 0 } error) return (new LifecycleResult(LifecycleOutcome.Rejected, error), null);
            var paid = (long)(Num(reply["paidMinor"]) ?? 0);
            return (new LifecycleResult(LifecycleOutcome.Ok), new ReopenPlan(order, paid, !CanVoidNow || paid > 0 && Flag(reply["paidNeedsPin"])));
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            return (Failed(e), null);
        }
    }

    /// <summary>Reopens the planned order and puts it on the ticket.</summary>
    public Task<LifecycleResult> ReopenAsync(ReopenPlan plan, ReceiptApproval? approval, CancellationToken ct = default) =>
        LifecycleCallAsync("orders/reopen", plan.Order, new JsonObject { ["approval"] = ApprovalJson(approval), ["priorPaidMinor"] = plan.PriorPaidMinor }, ct,
            () =>
            {
                RecordRisk("order_reopen", plan.Order.LocationId, plan.Order.TotalAmount, "", plan.Order.OrderId,
                    plan.Order.OrderNumber.ToString(CultureInfo.InvariantCulture), approval: approval);
                StartAddItems(plan.Order, plan.Order.QrCode);
            });

    /// <summary>Sends the ticket's order to the kitchen again (a reprint of what it has, numbered as the cloud counts the order's reprints).</summary>
    public async Task<LifecycleResult> RepeatTicketToKitchenAsync(CancellationToken ct = default)
    {
        if (Taking.Value.TargetOrder is not { } order) return new LifecycleResult(LifecycleOutcome.Rejected, "no order");
        if (!Online) return new LifecycleResult(LifecycleOutcome.NetworkFailed, Words.Offline(_locale));
        try
        {
            var reply = await CallAsync("orders/kitchen-repeat", new JsonObject
            {
                ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["stationId"] = _services.StationId, ["staff"] = ActorJson(),
            }, ct).ConfigureAwait(false);
            if (Str(reply["error"]) is "cashup_mismatch") return new LifecycleResult(LifecycleOutcome.CashupMismatch, Str(reply["detail"]));
            RecordRisk("kitchen_repeat", order.LocationId, 0, "", order.OrderId, order.OrderNumber.ToString(CultureInfo.InvariantCulture));
            await SignalKitchenReprint(order, reply["reprint"]).ConfigureAwait(false);
            return new LifecycleResult(Flag(reply["queued"]) ? LifecycleOutcome.Queued : LifecycleOutcome.Done);
        }
        catch (Exception e) when (e is not OperationCanceledException) { return Failed(e); }
    }

    /// <summary>The back-office page of the location's risk journal (signed in by a one-time code when the server gives one).</summary>
    public Task<string?> RiskHistoryUrlAsync(string adminWebBase, string locale, CancellationToken ct = default) =>
        WebPageAsync(adminWebBase, locale, "risk", new() { ["location"] = Taking.Value.Location?.Id ?? _services.HomeLocationId?.Invoke() }, ct);

    private async Task<LifecycleResult> LifecycleCallAsync(string path, OrderSummary order, JsonObject body, CancellationToken ct, Action done)
    {
        if (!Online) return new LifecycleResult(LifecycleOutcome.NeedsNetwork);
        body["orderId"] = order.OrderId;
        body["locationId"] = order.LocationId;
        body["staff"] = ActorJson();
        body["stationId"] = _services.StationId;
        try
        {
            var reply = await CallAsync(path, body, ct).ConfigureAwait(false);
            if (Str(reply["error"]) is { Length: > 0 } error) return new LifecycleResult(LifecycleOutcome.Rejected, Str(reply["message"]) ?? error);
        }
        catch (Exception e) when (e is not OperationCanceledException) { return Failed(e); }
        done();
        _ = _services.Orders?.RefreshAsync();
        return new LifecycleResult(LifecycleOutcome.Ok);
    }

    private static LifecycleResult Failed(Exception e) => e switch
    {
        StaffApiException { Status: >= 400 and < 500 } s => new LifecycleResult(LifecycleOutcome.Rejected, s.ErrorCode ?? s.Message),
        StaffApiException s => new LifecycleResult(LifecycleOutcome.SaveFailed, s.Message),
        _ => new LifecycleResult(LifecycleOutcome.NetworkFailed, e.Message),
    };

    /// <summary>
    /// A back-office page (<c>{admin}/{locale}/{path}?…</c>) opened in the browser, signed in by a one-time code when the
    /// server gives one; null without an admin address.
    /// </summary>
    private async Task<string?> WebPageAsync(string? adminWebBase, string locale, string path, Dictionary<string, string?> query, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(adminWebBase)) return null;
        var q = string.Join("&", query.Where(kv => !string.IsNullOrEmpty(kv.Value)).Select(kv => kv.Key + "=" + Uri.EscapeDataString(kv.Value!)));
        var url = adminWebBase.TrimEnd('/') + "/" + (string.IsNullOrEmpty(locale) ? "en" : locale) + "/" + path.Trim('/') + "/" + (q.Length > 0 ? "?" + q : "");
        if (!Online) return url;
        try
        {
            var reply = await CallAsync("web/handoff-code", new JsonObject { ["path"] = path }, ct).ConfigureAwait(false);
            return Str(reply["code"]) is { Length: > 0 } code ? url + "#c=" + Uri.EscapeDataString(code) : url;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Report(e, "web handoff");
            return url;
        }
    }
}

/// <summary>How a closed order is reopened: the order, what was paid for it already (minor units), and whether a manager's PIN is needed.</summary>
public sealed record ReopenPlan(OrderSummary Order, long PriorPaidMinor, bool NeedsPin);
