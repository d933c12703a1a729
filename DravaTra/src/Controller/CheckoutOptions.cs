using System.Text.Json.Nodes;
using DravaTra.Money.PaymentAdjust;
using Garvora.Core.Support;
using Garvora.Orders.Pay;
using Garvora.Sync.SettingsSync;

namespace DravaTra.Controller;

/// <summary>
/// The checkout's settings and reach: strings and locale, the locations' view settings, the session's lifetime, the card
/// terminal, menu photos, cash rounding, the fiscal-first mode and its KKT, and the gate before a new order is created.
/// </summary>
public sealed class CheckoutOptions
{
    public PosText? Text { get; init; }
    public string Locale { get; init; } = "en";

    /// <summary>Where the payment screen reads a location's view settings.</summary>
    public IPosViewSettingsSource? ViewSettings { get; init; }

    /// <summary>The session's lifetime: background checkout work stops with it.</summary>
    public CancellationToken Life { get; init; }

    /// <summary>Whether a card terminal is set up for the location.</summary>
    public Func<string, bool>? TerminalConfigured { get; init; }

    /// <summary>A card charge (location, operation id) is booked: its entry leaves the card journal.</summary>
    public Action<string, string>? CardSettled { get; init; }

    public Action<Exception, string>? OnError { get; init; }

    /// <summary>The base of menu photo links (<c>{ImagesBase}/{prefix}/menu-photos/{itemId}/medium.webp</c>).</summary>
    public string? ImagesBase { get; init; }

    /// <summary>The location's cash rounding rule (step 0.05, 0.1, 1 … and whether only down); null rounds nothing.</summary>
    public Func<string, CashRoundingRule?>? CashRoundingOf { get; init; }

    /// <summary>Whether the location prints the fiscal receipt before the order is paid (fiscal-first).</summary>
    public Func<string, CancellationToken, Task<bool>>? FiscalFirstOf { get; init; }

    /// <summary>Probes the location's KKT for a fiscal-first correction.</summary>
    public Func<string, CancellationToken, Task<AdjustKktProbe>>? FiscalFirstKktOf { get; init; }

    /// <summary>Prints a correction receipt on the location's KKT.</summary>
    public Func<string, JsonObject, CancellationToken, Task<AdjustCorrectionOutcome>>? FiscalFirstCorrection { get; init; }

    /// <summary>Checked before a new order is created for payment (an open shift); false stops the payment.</summary>
    public Func<string, CancellationToken, Task<bool>>? ReadyToCreateOrder { get; init; }
}
