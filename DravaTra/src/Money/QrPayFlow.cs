using System.Text.Json.Nodes;
using DravaTra.Controller;
using Garvora.Core.Models;
using Garvora.Orders.Bill;
using Garvora.Orders.Pay;

namespace DravaTra.Money;

/// <summary>Rules of the pay-by-QR flow.</summary>
public static class QrPayFlow
{
    private static readonly string[] Live = ["active", "connected", "ok", "enabled"];

    /// <summary>True when the ticket has lines not sent yet: a QR or link pays the saved bill only.</summary>
    public static bool UnsentNew(TakingUi ui) =>
        ui.Lines.Any(l => ui.SentLines.All(s => s.LineId != l.LineId));

    /// <summary>True when the saved order still has money due (not paid, not refunded, above zero).</summary>
    public static bool MoneyDue(TakingUi ui) =>
        ui.TargetOrder is { TotalAmount: > 0.004 } o && o.PaymentStatus is not ("paid" or "refunded");

    /// <summary>
    /// The online payment providers ready at the location: none when online payment is off;
    /// otherwise those whose status (a string, or an object with "status"/"enabled") is live.
    /// Statuses may sit at the top level or under "providers".
    /// </summary>
    public static IReadOnlyList<string> Providers(bool enabled, JsonObject? statuses)
    {
        if (!enabled || statuses is null) return [];
        var map = statuses["providers"] as JsonObject ?? statuses;
        var ready = new List<string>();
        foreach (var (id, node) in map)
        {
            var live = node switch
            {
                JsonValue v when v.TryGetValue<string>(out var s) => Live.Contains(s, StringComparer.OrdinalIgnoreCase),
                JsonValue v when v.TryGetValue<bool>(out var b) => b,
                JsonObject o => o["enabled"] is JsonValue e && e.TryGetValue<bool>(out var on) ? on
                    : o["status"]?.ToString() is { } st && Live.Contains(st, StringComparer.OrdinalIgnoreCase),
                _ => false,
            };
            if (live) ready.Add(id);
        }
        return ready;
    }

    /// <summary>
    /// Where a bill paid by QR stands. Due is the server's figure, else the total less every part paid (never below
    /// zero). Paid since open sums the online parts whose ids are not in <paramref name="known"/> (null ids are "").
    /// Covered: new online money left nothing due (with the due unknown, the status says paid); partial: some came;
    /// else waiting. A bill closed by its <paramref name="status"/> without being covered was closed elsewhere.
    /// </summary>
    public static QrPayView Of(OrderFile order, string currency, IReadOnlySet<string> known, string? status)
    {
        var parts = order.PosPayment?.Partials ?? [];
        var online = parts.Where(p => QrPay.IsOnlinePart(p) && !known.Contains(p.Id ?? "")).Sum(p => p.AmountMinor);
        var due = order.AmountDueMinor
            ?? (order.TotalAmount is { } total ? BillMoney.ToMinor(total, currency) - parts.Sum(p => p.AmountMinor) : null);
        var phase = online <= 0 ? QrPayPhase.Waiting
            : (due is { } d ? d <= 0 : status == "paid") ? QrPayPhase.Covered : QrPayPhase.Partial;
        var closed = status is "paid" or "completed" or "closed" or "cancelled" or "rejected";
        return new QrPayView(Math.Max(0, due ?? 0), online, phase, closed && phase != QrPayPhase.Covered);
    }
}

/// <summary>One poll of a QR payment: minor units due and paid online since the QR opened, the phase, and whether the bill was closed elsewhere.</summary>
public sealed record QrPayView(long DueMinor, long OnlineSinceOpenMinor, QrPayPhase Phase, bool ClosedElsewhere);
