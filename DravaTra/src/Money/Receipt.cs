using Garvora.Core.Models;
using DravaTra.Money.PaymentAdjust;

namespace DravaTra.Money;

/// <summary>
/// A receipt of the location's registry: a sale, a refund (linked to its sale through
/// <see cref="OriginalReceiptId"/>) or a cancellation. Money is in major units; a refund's
/// <see cref="Total"/> is negative.
/// </summary>
public sealed record Receipt
{
    public string Id { get; init; } = "";
    /// <summary>"sale", "refund" or "cancel".</summary>
    public string Type { get; init; } = "sale";
    /// <summary>Registry number; 0 or less while the registry has not numbered it.</summary>
    public int Number { get; init; }
    /// <summary>ISO time of issue.</summary>
    public string IssuedAt { get; init; } = "";
    public string? LocationId { get; init; }
    public string? ShiftId { get; init; }
    public string? OrderId { get; init; }
    public string? OrderNumber { get; init; }
    public string? TableLabel { get; init; }
    public string? Currency { get; init; }
    public StaffIdentity Cashier { get; init; } = new("", null, null);
    public ReceiptAudit? Audit { get; init; }
    public IReadOnlyList<ReceiptItem> Items { get; init; } = [];
    public double Subtotal { get; init; }
    public double Discount { get; init; }
    public double ServiceFee { get; init; }
    public double Tip { get; init; }
    public double Total { get; init; }
    /// <summary>The tenders that paid (or, on a refund, paid back) the receipt.</summary>
    public IReadOnlyList<ReceiptPayment> Payments { get; init; } = [];
    /// <summary>The sale a refund belongs to.</summary>
    public string? OriginalReceiptId { get; init; }
    public string? Reason { get; init; }
    /// <summary>True while the receipt waits in the sync journal for the registry.</summary>
    public bool? Pending { get; init; }
    /// <summary>ISO time the receipt was voided; null for a valid receipt.</summary>
    public string? Void { get; init; }
    /// <summary>Payment-method changes made after the sale, oldest first.</summary>
    public IReadOnlyList<AdjustRecord> PaymentAdjustments { get; init; } = [];
    /// <summary>Cash rounding printed on the paper receipt; null when none applied.</summary>
    public double? PaperRounding { get; init; }
    /// <summary>Round-up donation printed on the paper receipt; null when none.</summary>
    public double? PaperDonation { get; init; }

    /// <summary>The pay modes of the receipt as the filter names them: cash, card, giftcard, debt or other.</summary>
    public IEnumerable<string> PayModes() =>
        Payments.Select(p => ReceiptPayment.ModeOf(p.Method)).Distinct(StringComparer.Ordinal);
}

/// <summary>One tender of a receipt: the method ("cash", "card", ...), the amount and the card's last four digits.</summary>
public sealed record ReceiptPayment(string Method, double Amount, string? Last4 = null)
{
    /// <summary>The filter's pay mode of a method: cash, card, giftcard, debt, anything else "other".</summary>
    public static string ModeOf(string? method) => (method ?? "").Trim().ToLowerInvariant() switch
    {
        "cash" => "cash",
        "card" or "card-on-delivery" or "terminal" => "card",
        "giftcard" or "gift_card" or "gift-card" => "giftcard",
        "debt" or "tab" => "debt",
        _ => "other",
    };
}
