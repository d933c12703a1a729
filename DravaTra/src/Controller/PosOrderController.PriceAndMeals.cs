using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Money;
using DravaTra.Money.Comp;
using DravaTra.Money.FreePrice;
using Garvora.Orders.Taking;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    // ── free prices ──

    /// <summary>What a person may do with free prices alone: sell at a typed amount and change a line's price (a voider or an approver may).</summary>
    public FreePriceOperator FreePriceOperatorOf(RolePermissions? permissions, string? sub) =>
        new(sub, permissions is { CanVoid: true } or { CanApprove: true }, permissions is { CanApprove: true } or { CanVoid: true, MaxDiscountPercent: >= 100 });

    /// <summary>The ticket as free prices see it: locked while it is being sent or has no open ticket.</summary>
    public FreePriceOrder FreePriceOrderState()
    {
        var t = Taking.Value;
        return new FreePriceOrder(!t.Active || t.Submitting, t.TargetOrder?.OrderId);
    }

    /// <summary>A ticket line as a price change sees it (the menu price as the base; repriced when the line left it).</summary>
    public static PriceLineState PriceLineOf(TicketLine line)
    {
        var basePrice = line.Item is { } item && line.OptionNames is not { Count: > 0 } && line.ComboSelections is not { Count: > 0 } ? item.Price : line.ItemPrice;
        return new PriceLineState(line.LineId, line.LineName ?? line.Name, line.ItemPrice, basePrice, line.Quantity,
            line.KitchenLocked, line.IsCompanion, line.WorkflowStatus, Math.Abs(line.ItemPrice - basePrice) >= 0.005);
    }

    /// <summary>A new line id, taken before the open-amount dialog so its checks and the line share it.</summary>
    public string NewFreePriceLineId() => NewLineId();

    /// <summary>Adds the line an accepted open-amount check describes (its id, amount and quantity); false when it could not be added.</summary>
    public bool AddOpenAmountLine(FreePriceVerdict verdict, string label, string? comment, string? taxProfile)
    {
        if (!verdict.Ok || Taking.Value is not { Active: true, Submitting: false } || double.IsNaN(verdict.Amount) || verdict.Amount <= 0) return false;
        var line = new TicketLine
        {
            LineId = verdict.LineId.Length > 0 ? verdict.LineId : NewLineId(),
            ItemId = taxProfile is { Length: > 0 } tp ? "open-amount:" + tp : "open-amount",
            Name = label,
            LineName = label,
            Quantity = Math.Max(1, verdict.Qty),
            ItemPrice = PosFreePrice.Round2(verdict.Amount),
            Note = string.IsNullOrWhiteSpace(comment) ? null : comment.Trim(),
            GuestNo = Taking.Value.ActiveGuestNo > 0 ? Taking.Value.ActiveGuestNo : null,
        };
        return Place(line, true) is not null;
    }

    /// <summary>Records the risk events of an accepted free-price check (with the approver, the reason and the comment).</summary>
    public void RecordFreePriceRisk(FreePriceVerdict verdict, string detail, ReceiptApproval? approval, string? comment)
    {
        var loc = verdict.LocationId is { Length: > 0 } own ? own : Taking.Value.Location?.Id;
        if (loc is null) return;
        var tail = string.Join(" · ", new[] { verdict.Reason, string.IsNullOrWhiteSpace(comment) ? null : comment.Trim() }.OfType<string>());
        foreach (var risk in verdict.RiskEvents)
            RecordRisk(risk.Type, loc, risk.Amount, detail + (tail.Length > 0 ? " · " + tail : ""), Taking.Value.TargetOrder?.OrderId,
                Taking.Value.TargetOrder?.OrderNumber.ToString(CultureInfo.InvariantCulture), approval: approval);
    }

    /// <summary>
    /// Sets a line's unit price as an accepted check says (or back to its base). An unsent line changes on the ticket; a
    /// sent one on the server first, online only.
    /// </summary>
    public async Task<CompResult> SetLinePriceAsync(FreePriceVerdict verdict, ReceiptApproval? approval, CancellationToken ct = default)
    {
        if (!verdict.Ok) return new CompResult(CompOutcome.Invalid, verdict.Refusal);
        var t = Taking.Value;
        var price = PosFreePrice.Round2(verdict.Amount);
        if (t.Lines.Any(l => l.LineId == verdict.LineId && !l.KitchenLocked))
        {
            Update(s => s with { Lines = [.. s.Lines.Select(l => l.LineId == verdict.LineId ? l with { ItemPrice = price } : l)] });
            return new CompResult(CompOutcome.Done);
        }
        if (t.SentLines.All(l => l.LineId != verdict.LineId) || t.TargetOrder is not { } order) return new CompResult(CompOutcome.Gone);
        if (t.UnsentCount > 0) return new CompResult(CompOutcome.UnsentFirst);
        if (!Online) return new CompResult(CompOutcome.Offline);
        try
        {
            await CallAsync("orders/line-price", new JsonObject
            {
                ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["lineId"] = verdict.LineId, ["unitPrice"] = price,
                ["reset"] = verdict.Reset, ["reason"] = verdict.Reason, ["comment"] = verdict.Comment, ["approval"] = ApprovalJson(approval),
            }, ct).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Report(e, "line price");
            return new CompResult(CompOutcome.Failed, e.Message);
        }
        Update(s => s with { Lines = [.. s.Lines.Select(l => l.LineId == verdict.LineId ? l with { ItemPrice = price } : l)] });
        return new CompResult(CompOutcome.Done);
    }

    // ── staff and house meals ──

    private readonly List<StaffMealEntry> _staffMeals = [];

    /// <summary>The location's staff meal norm (meals and money per person a day); the kept one offline, none when never read.</summary>
    public async Task<StaffMealPolicy> StaffMealPolicyAsync(string locationId, CancellationToken ct = default)
    {
        try
        {
            var reply = await CallAsync("staff-meals/policy", new JsonObject { ["locationId"] = locationId }, ct).ConfigureAwait(false);
            var policy = new StaffMealPolicy(DravaTra.Catalog.ViewJson.Int(reply["perDayCount"]) ?? 0, Num(reply["perDayAmount"]) ?? 0);
            Keep("staff-meal-policy/" + locationId, ToJson(policy));
            return policy;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Report(e, "staff meal policy");
            return Kept("staff-meal-policy/" + locationId) is { } k && FromJson<StaffMealPolicy>(k.Value) is { } kept ? kept : StaffMealPolicy.None;
        }
    }

    /// <summary>Whether the norm can be saved now (the server answers).</summary>
    public bool CanSaveStaffMealPolicy => Online;

    /// <summary>Saves the location's staff meal norm; online only.</summary>
    public async Task<CompResult> SaveStaffMealPolicyAsync(string locationId, StaffMealPolicy policy, CancellationToken ct = default)
    {
        if (!Online) return new CompResult(CompOutcome.NeedsNetwork);
        try
        {
            await CallAsync("staff-meals/policy/save", new JsonObject
            {
                ["locationId"] = locationId, ["perDayCount"] = policy.PerDayCount, ["perDayAmount"] = policy.PerDayAmount, ["staff"] = ActorJson(),
            }, ct).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException) { return new CompResult(CompOutcome.Failed, e.Message); }
        Keep("staff-meal-policy/" + locationId, ToJson(policy));
        return new CompResult(CompOutcome.Done);
    }

    /// <summary>Today's staff and house meals closed on this register (local day).</summary>
    public IReadOnlyList<StaffMealEntry> StaffMealsToday()
    {
        var today = DateTimeOffset.Now.Date;
        lock (_gate) return [.. _staffMeals.Where(m => m.At.ToLocalTime().Date == today)];
    }

    /// <summary>
    /// Closes the ticket's order as a staff or house meal (at no charge) with the draft's person and note, approved when
    /// the draft needed it. A paid order or one out for delivery is blocked; online only.
    /// </summary>
    public async Task<CompResult> CloseAsStaffMealAsync(StaffMealDraft draft, string reasonLabel, ReceiptApproval? approval, CancellationToken ct = default)
    {
        var t = Taking.Value;
        if (t.TargetOrder is not { } order || t.UnsentCount > 0) return new CompResult(CompOutcome.UnsentFirst);
        if (order.PaymentStatus is "paid" or "completed") return new CompResult(CompOutcome.Blocked, null, StaffMealBlock.Paid);
        if (t.IsDeliveryTicket || order.OrderType == "delivery") return new CompResult(CompOutcome.Blocked, null, StaffMealBlock.Delivery);
        if (PosStaffMeal.Problem(draft) != StaffMealProblem.None) return new CompResult(CompOutcome.Invalid);
        if (!Online) return new CompResult(CompOutcome.NeedsNetwork);
        var amount = PosStaffMeal.Subtotal(t.AllLines);
        try
        {
            await CallAsync("orders/staff-meal", new JsonObject
            {
                ["orderId"] = order.OrderId, ["locationId"] = order.LocationId, ["kind"] = draft.Kind, ["staffSub"] = draft.StaffSub,
                ["staffName"] = draft.StaffName, ["note"] = PosStaffMeal.NormalizedNote(draft.Note), ["overLimit"] = draft.OverLimit,
                ["amount"] = amount, ["approval"] = ApprovalJson(approval), ["staff"] = ActorJson(),
            }, ct).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException) { return new CompResult(CompOutcome.Failed, e.Message); }
        lock (_gate) _staffMeals.Add(new StaffMealEntry(order.OrderId, draft.Kind, draft.StaffSub, amount, DateTimeOffset.UtcNow));
        RecordRisk("staff_meal", order.LocationId, amount, PosStaffMeal.Detail(draft, reasonLabel), order.OrderId,
            order.OrderNumber.ToString(CultureInfo.InvariantCulture), approval: approval);
        _ = _services.Orders?.RefreshAsync();
        return new CompResult(CompOutcome.Done);
    }
}

/// <summary>The ticket as free prices see it: locked (being sent, or no open ticket) and the order it adds to.</summary>
public sealed record FreePriceOrder(bool Locked, string? OrderId);
