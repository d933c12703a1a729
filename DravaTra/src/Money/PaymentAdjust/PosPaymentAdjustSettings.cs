namespace DravaTra.Money.PaymentAdjust;

/// <summary>A location's payment-adjust settings, normalized: on/off, the countries, how many days back, PIN always, the reasons offered.</summary>
public sealed record PosPaymentAdjustSettings(bool Enabled, int WindowDays, bool PinAlways, IReadOnlyList<string> Reasons)
{
    /// <summary>Countries it is offered in; empty for all.</summary>
    public IReadOnlyList<string> Countries { get; init; } = [];
}
