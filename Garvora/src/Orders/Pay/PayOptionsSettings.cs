namespace Garvora.Orders.Pay;

/// <summary>A location's own way to pay, offered as a one-tap chip (a voucher, a bank transfer); <see cref="Method"/> is the built-in method it books as.</summary>
public sealed record PayTender(string Id, string Name, string? Icon, string Method = "other");

/// <summary>The location's charity fund: whether round-up is on, the fund's name and the step the bill is rounded up to.</summary>
public sealed record DonationFund(bool Enabled, string FundName, double RoundTo)
{
    public static DonationFund Off { get; } = new(false, "", 1);
}

/// <summary>How cash payments are rounded at the location: to a multiple of <see cref="Step"/>, down only or to the nearest.</summary>
public sealed record CashRoundingRule(double Step, bool DownOnly);

/// <summary>
/// A location's pay options on the payment sheet: its tender shortcuts, the foreign currencies it takes in cash (with
/// the last known rates), the donation fund, and the cash rounding (null: none).
/// </summary>
public sealed record PayOptionsSettings
{
    public static PayOptionsSettings None { get; } = new();

    public IReadOnlyList<PayTender> Tenders { get; init; } = [];
    public IReadOnlyList<ForeignCashCurrency> Currencies { get; init; } = [];
    public DonationFund Donation { get; init; } = DonationFund.Off;
    public CashRoundingRule? Rounding { get; init; }

    /// <summary>The kept rate of a currency the location takes; null when it takes none by that code.</summary>
    public ForeignCashCurrency? FxQuoteOf(string code) =>
        Currencies.FirstOrDefault(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase));
}
