namespace DravaTra.Display;

/// <summary>
/// A ticket as the customer screen lays it out: its lines, discounts (and what they save altogether), fees, tips,
/// total, a QR code to pay with, and the change of a cash payment.
/// </summary>
public sealed record CustomerScreenTicket(IReadOnlyList<CustomerScreenRow> Items, IReadOnlyList<CustomerScreenTicket.Line> Savings,
    IReadOnlyList<CustomerScreenTicket.Line> Fees, IReadOnlyList<CustomerScreenTicket.Line> Tips, CustomerScreenTicket.Line? Total)
{
    /// <summary>A labelled amount.</summary>
    public sealed record Line(string Label, string Amount);

    /// <summary>A QR code to pay with and the hint under it.</summary>
    public sealed record Qr(string Url, string Hint);

    /// <summary>What the discounts save altogether, as the amounts are written; empty without discounts.</summary>
    public string Saved { get; init; } = "";

    public Qr? PayQr { get; init; }

    public CustomerScreenChange? Change { get; init; }
}
