namespace DravaTra.Display;

/// <summary>A cash payment's change as the customer reads it: what was received and what comes back (null: none).</summary>
public sealed record CustomerScreenChange(string ReceivedLabel, string Received, string? ChangeText)
{
    /// <summary>One line: <c>Received 50.00 · Change 7.50</c>.</summary>
    public string Line() => ChangeText is null ? $"{ReceivedLabel} {Received}" : $"{ReceivedLabel} {Received} · {ChangeText}";
}

/// <summary>
/// What the till has for the customer screen now: the plain lines (the total last), whether the result of a payment
/// is held on screen, whether a payment is going on, the site's settings, the workspace, the place's name, the
/// language, the ticket the lines make, the change of a cash payment and the place's logo.
/// </summary>
public sealed record CustomerScreenInput(IReadOnlyList<string> Lines, bool Frozen, bool Paying, CustomerScreenSiteSource? Site, string? WorkspaceId,
    string? PlaceName, string? Locale, CustomerScreenTicket? Ticket, CustomerScreenChange? Change, string? LogoUrl)
{
    /// <summary>Nothing to show: the idle screen.</summary>
    public static CustomerScreenInput Idle { get; } = Of([], false, false, null, null, null, null);

    /// <summary>The input for these lines; the ticket is read from them, with the QR to pay with and the change attached.</summary>
    public static CustomerScreenInput Of(IReadOnlyList<string> lines, bool frozen, bool paying, CustomerScreenSiteSource? site, string? workspaceId,
        string? placeName, string? locale, CustomerScreenTicket.Qr? payQr = null, CustomerScreenChange? change = null, string? logoUrl = null) =>
        new([.. lines], frozen, paying, site, workspaceId, placeName, locale,
            CustomerDisplay.TicketOf(lines) is { } t ? t with { PayQr = payQr, Change = change } : null, change, logoUrl);

    /// <summary>
    /// The change of a cash payment: <paramref name="received"/> and, when some comes back, <paramref name="change"/>
    /// put into <paramref name="changeTemplate"/> (<c>{amount}</c>); null when nothing was received in cash.
    /// </summary>
    public static CustomerScreenChange? ChangeOf(double? received, double change, Func<double, string> format, string receivedLabel,
        string changeTemplate) =>
        received is { } r
            ? new CustomerScreenChange(receivedLabel, format(r), change > 0 ? changeTemplate.Replace("{amount}", format(change), StringComparison.Ordinal) : null)
            : null;
}
