namespace Garvora.Orders.Pay;

/// <summary>
/// The pay options of one bill: the location's settings, the option sections the screen shows, the picked method,
/// whether the register is offline, whether a card part is already paid, the country, the bill's currency and whether
/// this operator may configure the options.
/// </summary>
public sealed record PayOptionsContext(PayOptionsSettings Settings, IReadOnlySet<string> Shown, string Method, bool Offline,
    bool CardPaid, string? Country, string Currency, bool Manager);
