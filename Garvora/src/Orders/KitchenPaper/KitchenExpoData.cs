namespace Garvora.Orders.KitchenPaper;

/// <summary>The expo slip of a batch: every line with the station cooking it, stations in routing order.</summary>
public sealed record KitchenExpoData
{
    public string OrderNumber { get; init; } = "";
    public string? TableName { get; init; }
    public string? TabName { get; init; }
    public string? WaiterName { get; init; }
    public bool Rush { get; init; }
    public IReadOnlyList<KitchenExpoLine> Lines { get; init; } = [];
    /// <summary>Station names in routing order; null when no station routes by category.</summary>
    public IReadOnlyList<string>? StationOrder { get; init; }
    public string Locale { get; init; } = "en";
    public KitchenPaperSettings? Paper { get; init; }
}

/// <summary>A line of the expo slip, the station cooking it (null: none), and whether it is held back from print.</summary>
public sealed record KitchenExpoLine(KitchenTicketLine Line, string? Station, bool NoPrint);
