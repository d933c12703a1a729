namespace Garvora.Orders.KitchenPaper;

/// <summary>The header of a kitchen ticket and how it prints: order, table, tab, waiter, guests, station, paper.</summary>
public sealed record KitchenTicketData
{
    public string OrderNumber { get; init; } = "";
    public string? TableName { get; init; }
    public string? TabName { get; init; }
    public string? WaiterName { get; init; }
    public int? GuestCount { get; init; }
    public bool Rush { get; init; }
    public string Locale { get; init; } = "en";
    public KitchenTicketLabels Labels { get; init; } = new();
    public string? StationName { get; init; }
    /// <summary><c>changes</c> for a copy of the changes on the receipt printer; null for a station ticket.</summary>
    public string? Headline { get; init; }
    public int Width { get; init; } = 42;
    public string? Codepage { get; init; }
    public IReadOnlyList<KitchenAlsoLine>? AlsoInOrder { get; init; }
    public KitchenPaperSettings? Paper { get; init; }
    /// <summary>The lines to print and the voids of the batch; the batch number (2 and up print as an addition).</summary>
    public IReadOnlyList<KitchenTicketLine> Lines { get; init; } = [];
    public IReadOnlyList<KitchenTicketLine> Voids { get; init; } = [];
    public int BatchNo { get; init; } = 1;
}
